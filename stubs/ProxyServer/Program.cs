// Stand-in for the proxy server the library talks to: runs StandInServer on a loopback port.
using System;
using System.Net;
using System.Threading;
using ProxyServer;

if (args.Length is < 1 or > 2 || !int.TryParse(args[0], out var port) || port is < 0 or > 65535
    || (args.Length == 2 && args[1] != "--maintenance"))
{
    Console.Error.WriteLine("usage: ProxyServer <port> [--maintenance]");
    return 2;
}

using var server = new StandInServer(IPAddress.Loopback, port, args.Length == 2, StandInServer.LoadCertificate());
server.Start();
Console.WriteLine($"Stand-in server listening on 127.0.0.1:{server.Port}{(args.Length == 2 ? " under maintenance" : "")}");
Thread.Sleep(Timeout.Infinite);
return 0;

using System.Net;
using System.Net.Sockets;
using Common.Connection.Connection.Sockets;
using Core.Container.Attributes;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Connection.Factories
{
    /// <summary>
    /// Connects to IPAddressToConnect when it is set, else to Host. IPv4 addresses get an IPv4
    /// socket; anything else gets a dual-mode IPv6 socket, which also reaches IPv4 hosts.
    /// </summary>
    [Export(typeof(ISocketFactory))]
    public class SocketFactory : ISocketFactory
    {
        public const int ConnectTimeoutInSeconds = 10;

        public ISocket CreateSocket(ConnectionEndPoint endPoint)
        {
            var hostOrIp = endPoint.IPAddressToConnect.HasChars() ? endPoint.IPAddressToConnect : endPoint.Host;
            var isIpv4 = IPAddress.TryParse(hostOrIp, out var address) && address.AddressFamily == AddressFamily.InterNetwork;

            var socket = new MobileSocketWrapper(isIpv4 ? AddressFamily.InterNetwork : AddressFamily.InterNetworkV6,
                SocketType.Stream, ProtocolType.Tcp, ConnectTimeoutInSeconds);
            try
            {
                if (!isIpv4)
                    socket.DisableIpv6Only();
                socket.Connect(hostOrIp, endPoint.Port);
                return socket;
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }
    }
}

// Stand-in for the proxy server the library talks to. TLS on one address; per connection it reads
// the HTTP request head, then either speaks the protobuf frames after an "Upgrade: protobuf" head
// or answers "GET /connections" with its open connections as JSON. Frames are a varint length,
// then the envelope's varint payload type and the envelope, which carries the message.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.Server.Common;
using Core.Framework.Extension.Base128;
using ProtoBuf;

namespace ProxyServer
{
    public sealed class StandInServer : IDisposable
    {
        public const string UnsupportedRequestErrorCode = "UNSUPPORTED_REQUEST";

        private readonly TcpListener _listener;
        private readonly bool _underMaintenance;
        private readonly X509Certificate2 _certificate;
        private readonly ConcurrentDictionary<int, ConnectionInfo> _connections = new ConcurrentDictionary<int, ConnectionInfo>();
        private int _lastConnectionId;

        public StandInServer(IPAddress address, int port, bool underMaintenance, X509Certificate2 certificate)
        {
            _listener = new TcpListener(address, port);
            _underMaintenance = underMaintenance;
            _certificate = certificate;
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// The self-signed certificate for localhost and 127.0.0.1 that clients trust.
        /// </summary>
        public static X509Certificate2 LoadCertificate()
        {
            var folder = AppContext.BaseDirectory;
            return X509Certificate2.CreateFromPemFile(Path.Combine(folder, "trusted", "localhost.pem"),
                Path.Combine(folder, "localhost.key.pem"));
        }

        public void Start()
        {
            _listener.Start();
            _ = AcceptAsync();
        }

        public void Dispose()
        {
            _listener.Stop();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception exception) when (exception is ObjectDisposedException or SocketException)
                {
                    return;
                }

                _ = ServeAsync(client);
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            var id = Interlocked.Increment(ref _lastConnectionId);
            var remote = client.Client.RemoteEndPoint?.ToString();
            try
            {
                using (client)
                using (var stream = new SslStream(client.GetStream()))
                {
                    await stream.AuthenticateAsServerAsync(_certificate);
                    var head = await ReadHeadAsync(stream);
                    if (head.StartsWith("GET /connections ", StringComparison.Ordinal))
                    {
                        await WriteConnectionsAsync(stream);
                        return;
                    }

                    if (Header(head, "Upgrade") != "protobuf")
                    {
                        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nConnection: close\r\n\r\n"));
                        return;
                    }

                    var connection = new ConnectionInfo { Id = id, Remote = remote, ProxyProtocol = Header(head, "Proxy-Protocol") };
                    Console.WriteLine($"Connection {id} from {remote}: Proxy-Protocol {connection.ProxyProtocol}");
                    _connections[id] = connection;
                    try
                    {
                        while (await ReadFrameAsync(stream) is { } message)
                            await AnswerAsync(stream, connection, message);
                    }
                    finally
                    {
                        _connections.TryRemove(id, out _);
                    }
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine($"Connection {id} from {remote} ended: {exception.Message}");
            }
        }

        private async Task AnswerAsync(Stream stream, ConnectionInfo connection, ProtoMessage message)
        {
            if (message.PayloadType == new ProtoHeartbeatEvent().PayloadType)
            {
                connection.Heartbeats++;
                return;
            }

            connection.Requests++;
            IHasPayloadType reply;
            if (_underMaintenance)
                reply = new ProtoErrorRes { ErrorCode = nameof(ProtoCSErrorCode.SERVER_IS_UNDER_MAINTENANCE), Description = "The server is under maintenance" };
            else if (message.PayloadType == new ProtoProxyPingReq().PayloadType)
                reply = new ProtoProxyPingRes();
            else if (message.PayloadType == new ProtoServerTimeReq().PayloadType)
                reply = new ProtoServerTimeRes { ServerTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            else
                reply = new ProtoErrorRes { ErrorCode = UnsupportedRequestErrorCode, Description = $"Payload type {message.PayloadType} is not served" };

            var envelope = new ProtoMessage { PayloadType = reply.PayloadType, Payload = Serialize(reply), ClientMsgId = message.ClientMsgId };
            var body = Base128Helper.GetVariantBytes((int)ProtoMessage.OwnPayloadType).Concat(Serialize(envelope)).ToArray();
            await stream.WriteAsync(Base128Helper.GetVariantBytes(body.Length).Concat(body).ToArray());
        }

        private async Task WriteConnectionsAsync(SslStream stream)
        {
            var json = JsonSerializer.Serialize(_connections.Values.OrderBy(connection => connection.Id));
            var body = Encoding.UTF8.GetBytes(json);
            var head = $"HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
            await stream.WriteAsync(Encoding.ASCII.GetBytes(head).Concat(body).ToArray());
            await stream.ShutdownAsync();
        }

        private static async Task<string> ReadHeadAsync(Stream stream)
        {
            var head = new List<byte>();
            var one = new byte[1];
            while (!head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                if (await stream.ReadAsync(one) == 0 || head.Count > 8192)
                    throw new IOException("The request head did not end");
                head.Add(one[0]);
            }

            return Encoding.ASCII.GetString(head.ToArray());
        }

        private static string Header(string head, string name)
        {
            var prefix = name + ":";
            return head.Split("\r\n").FirstOrDefault(line => line.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                       ?.Substring(prefix.Length).Trim();
        }

        /// <summary>
        /// Null when the client closed the connection before a frame began.
        /// </summary>
        private static async Task<ProtoMessage> ReadFrameAsync(Stream stream)
        {
            var length = await ReadVarintAsync(stream);
            if (length == null)
                return null;

            var frame = new byte[length.Value];
            await stream.ReadExactlyAsync(frame);
            using var body = new MemoryStream(frame);
            var payloadType = await ReadVarintAsync(body);
            if (payloadType != ProtoMessage.OwnPayloadType)
                throw new InvalidDataException($"A frame must hold an envelope, not payload type {payloadType}");
            return Serializer.Deserialize<ProtoMessage>(body);
        }

        private static async Task<uint?> ReadVarintAsync(Stream stream)
        {
            var one = new byte[1];
            uint value = 0;
            for (var shift = 0; shift < 35; shift += 7)
            {
                if (await stream.ReadAsync(one) == 0)
                    return shift == 0 ? null : throw new EndOfStreamException("The stream ended inside a varint");
                value |= (uint)(one[0] & 0x7F) << shift;
                if ((one[0] & 0x80) == 0)
                    return value;
            }

            throw new InvalidDataException("A varint is longer than five bytes");
        }

        private static byte[] Serialize(object value)
        {
            using var stream = new MemoryStream();
            Serializer.NonGeneric.Serialize(stream, value);
            return stream.ToArray();
        }

        public sealed class ConnectionInfo
        {
            public int Id { get; init; }
            public string Remote { get; init; }
            public string ProxyProtocol { get; init; }
            public int Requests { get; set; }
            public int Heartbeats { get; set; }
        }
    }
}

/*
 * Checks small connection parts on their own: how ConnectionEndPoint is built from proxy data and
 * formatted, how pooled and plain buffers behave after Dispose, what text each handshake generator
 * writes, and how the upgrade handshake handler reacts to a connect. The last test builds a
 * three-stage pipeline whose outbound Forward handler passes messages to the Channel double. The
 * bytes the handshake handler sends can then be read back from Channel.Sent, while
 * FinalInboundHandler records that the connect message was passed on unchanged.
 */
using System;
using System.Text;
using Common.Connection.Connection;
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.Services;
using Common.Connection.Extensions;
using Common.Connection.Handlers;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Handlers.Outbound.Handshake;
using Common.Connection.Http;
using Common.Domain.Connection;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Xunit;

namespace Common.Connection.Tests
{
    public class PartsTests
    {
        [Theory]
        [InlineData(true, "", "192.0.2.7")]
        [InlineData(false, "proxy.example", "192.0.2.7")]
        public void ProxyEndPointsUseTheHostUnlessTheProxySaysToUseItsAddress(bool useIpAddress, string host, string ip)
        {
            // FromProxy always fills the IP slot, and fills the host slot only when the proxy does
            // not ask for its address; the two InlineData rows show both outcomes.
            var endPoint = ConnectionEndPoint.FromProxy(new ProxyInfo(useIpAddress, "192.0.2.7", "proxy.example"), 5035);

            Assert.Equal(new ConnectionEndPoint(host, ip, 5035), endPoint);
            // FormatForLog and GetHostOrIp use the host when one is set and fall back to the IP
            // when the host is empty.
            Assert.Equal(useIpAddress ? "[192.0.2.7:5035]" : "[proxy.example:5035]", endPoint.FormatForLog());
            Assert.Equal(useIpAddress ? "192.0.2.7" : "proxy.example", endPoint.GetHostOrIp());
        }

        [Fact]
        public void HttpsUrlsBracketIpv6AddressesAndMissingProxyFieldsBecomeEmpty()
        {
            // An IPv6 address is wrapped in square brackets in the URL so its colons are not read
            // as the port separator.
            Assert.Equal("https://[2001:db8::1]:443/", new ConnectionEndPoint("", "2001:db8::1", 443).GetHttpsConnectionUrl());
            Assert.Equal("https://proxy.example:443/", new ConnectionEndPoint("proxy.example", "", 443).GetHttpsConnectionUrl());
            // Null proxy fields end up as empty strings, so the endpoint compares equal to one
            // built from an empty host and IP.
            Assert.Equal(new ConnectionEndPoint("", "", 1), ConnectionEndPoint.FromProxy(new ProxyInfo(false, null, null), 1));
        }

        [Fact]
        public void BuffersThrowOnceDisposedAndPooledBuffersKeepTheRentedLength()
        {
            // Rent may hand back a larger array than asked for, so Length stays at the requested
            // 10 while Bytes.Length is only bounded below.
            var pooled = new BufferPoolService().Rent(10);
            var plain = new PlainBuffer(new byte[3]);
            Assert.Equal(10, pooled.Length);
            Assert.True(pooled.Bytes.Length >= 10);
            Assert.Equal(3, plain.Length);

            pooled.Dispose();
            plain.Dispose();
            // Disposing a second time must not throw for either buffer type.
            pooled.Dispose();
            plain.Dispose();

            Assert.Throws<ObjectDisposedException>(() => pooled.Bytes);
            // After disposal the pooled buffer reports a length of 0, but the plain buffer throws
            // on Length, so the two types differ here.
            Assert.Equal(0, pooled.Length);
            Assert.Throws<ObjectDisposedException>(() => plain.Bytes);
            Assert.Throws<ObjectDisposedException>(() => plain.Length);
        }

        [Theory]
        [InlineData(typeof(CIdUpgradeToProtobufHandshakeGenerator), "uproxy-v1")]
        [InlineData(typeof(ServerUpgradeToProtobufHandshakeGenerator), "cserver-proxy-v1")]
        [InlineData(typeof(UProxyHubV1UpgradeToProtobufHandshakeGenerator), "uproxy-hub-v1")]
        public void HandshakeGeneratorsWriteTheirProxyProtocol(Type generatorType, string protocol)
        {
            // Each generator type is built with its parameterless constructor, and the expected
            // handshake differs only in the Proxy-Protocol header.
            var generator = (IUpgradeToProtobufHandshakeGenerator)Activator.CreateInstance(generatorType);

            Assert.Equal($"GET https://h:1/ HTTP/1.1\r\nUpgrade: protobuf\r\nProxy-Protocol: {protocol}\r\n\r\n",
                generator.GenerateHandshake("https://h:1/"));
        }

        [Fact]
        public void TheHandshakeHandlerSendsTheUpgradeOnConnectAndPassesTheConnectOn()
        {
            // Only the HTTP text serializer is given and the other four dependencies are null, so
            // the handshake path here needs nothing else from the factory.
            var factory = new ConnectionPipelineHandlerFactory(null, null, new HttpTextSerializer(), null, null);
            var loggerFactory = LoggerFactory.GetLoggerFactory(nameof(PartsTests));
            var channel = new Channel();
            var final = new FinalInboundHandler();
            var pipeline = PipelineBuilder.Create()
                .AddOutboundStreamHandler(new Forward())
                .AddInboundStreamHandler(factory.CreateUpgradeToProtobufHandshakeHandler(new CIdUpgradeToProtobufHandshakeGenerator(), loggerFactory))
                .AddInboundStreamHandler(final)
                .Build(loggerFactory.GetNullLogger());
            // The channel must be set before sending, since the outbound chain ends at it and that
            // is where the handshake bytes are captured.
            pipeline.SetNetworkChannel(channel);
            ConnectedMessage connected = null;
            final.On<ConnectedMessage>().Received += m => connected = m;

            var message = new ConnectedMessage(new ConnectionEndPoint("localhost", "127.0.0.1", 5035));
            pipeline.SendInboundStream(message);

            // The handshake URL comes from the connected endpoint's host and port 5035, and the
            // bytes are decoded as UTF-8 only up to buffer.Length, not across the whole array.
            var buffer = Assert.IsType<SendBytesMessage>(channel.Sent).Buffer;
            Assert.Equal("GET https://localhost:5035/ HTTP/1.1\r\nUpgrade: protobuf\r\nProxy-Protocol: uproxy-v1\r\n\r\n",
                Encoding.UTF8.GetString(buffer.Bytes, 0, buffer.Length));
            // The handler forwards the very same ConnectedMessage instance downstream after
            // sending the upgrade.
            Assert.Same(message, connected);
        }

        private sealed class ProxyInfo : IProxyInfo
        {
            public ProxyInfo(bool useIpAddress, string ipAddress, string hostName)
            {
                UseIPAddress = useIpAddress;
                IPAddress = ipAddress;
                HostName = hostName;
            }

            public bool UseIPAddress { get; }
            public string IPAddress { get; }
            public string HostName { get; }
        }

        /// <summary>
        /// Passes each outbound message straight on so it reaches the network channel at the end of
        /// the chain.
        /// </summary>
        private sealed class Forward : IOutboundHandler
        {
            public void HandleOutboundStream(IOutboundHandlerContext context, IOutboundPipelineMessage message) => context.SendOutboundStream(message);
        }

        private sealed class Channel : INetworkChannel
        {
            public IOutboundPipelineMessage Sent { get; private set; }

            public void HandleOutboundStream(IOutboundPipelineMessage message) => Sent = message;
        }
    }
}

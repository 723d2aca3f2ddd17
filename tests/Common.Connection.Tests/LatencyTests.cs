/*
 * Tests latency measurement against the shared server. It uses a pipeline assembled here with a
 * PingHandler on both chains, and the advanced latency pipeline from its factory. Results are
 * observed through the final inbound handler using Received, which must be called before the
 * triggering send so that no message is missed. The ping test also checks that a ping sent while
 * another is still outstanding fails the pipeline.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.PipelineFactories;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.Requests;
using Common.Connection.Connection.Responses;
using Common.Connection.Handlers;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Handlers.InboundAndOutbound.PingHandlers;
using Common.Connection.Handlers.InboundAndOutbound.ReadLoop;
using Common.Connection.Handlers.Outbound;
using Common.Connection.Handlers.Outbound.Handshake;
using Common.Domain.Connection;
using Core.Container;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Tasks;
using Core.Framework.Extension.Time;
using Xunit;
using static Common.Connection.Tests.ServerFixture;

namespace Common.Connection.Tests
{
    [Collection(ServerCollection.Name)]
    public class LatencyTests
    {
        private readonly ServerFixture _fixture;

        public LatencyTests(ServerFixture fixture) => _fixture = fixture;

        [Fact]
        public async Task ThePingHandlerTimesAProxyPingAndRefusesASecondPingWhileOneIsOut()
        {
            using var container = ContainerTests.Build();
            var final = container.Resolve<IFinalInboundHandler>();
            var pipeline = PingPipeline(container, final);
            // All three subscriptions are made before connecting, so none of the messages can
            // arrive unobserved.
            var response = Received<ReceivedResponseOrEventPipelineMessage>(final, m => m.ResponseOrEvent is PingResponse);
            var failure = Received<PipelineFailureMessage>(final, _ => true);
            var authenticated = Received<AuthenticatedMessage>(final, _ => true);

            pipeline.SendOutboundStream(new ConnectToEndPointMessage(EndPoint(_fixture.Server)));
            await authenticated;
            pipeline.SendOutboundStream(new SendRequestMessage(new PingRequest()));
            var pingTime = ((PingResponse)(await response).ResponseOrEvent).PingTime;
            // The first of these two pings goes out; the second is sent while the first is still
            // outstanding and fails.
            pipeline.SendOutboundStream(new SendRequestMessage(new PingRequest()));
            pipeline.SendOutboundStream(new SendRequestMessage(new PingRequest()));

            // The measured time must be positive and below WaitLimit.
            Assert.InRange(pingTime, TimeSpan.FromTicks(1), WaitLimit);
            // The pipeline failure wraps the ping handler's exception as its inner exception.
            var exception = Assert.IsType<InvalidOperationException>((await failure).Exception.InnerException);
            Assert.Equal("Only one ping request per time is allowed", exception.Message);
            pipeline.SendOutboundStream(new DisconnectMessage());
        }

        [Fact]
        public async Task AnAdvancedLatencyRequestYieldsTheBodyOfTheServersReply()
        {
            using var container = ContainerTests.Build();
            var manager = await ConnectAsync<ICIdPipelineFactory>(container, _fixture.Server);
            var final = container.Resolve<IFinalInboundHandler>();
            var pipeline = container.Resolve<IServerProxyAdvancedLatencyMeasurePipelineFactory>()
                .Create(final, LoggerFactory.GetLoggerFactory("latency"));
            var response = Received<AdvancedLatencyResponseMessage>(final, _ => true);

            pipeline.SendOutboundStream(new ConnectToEndPointMessage(EndPoint(_fixture.Server)));
            // The request names the fixture server's own host and port.
            pipeline.SendOutboundStream(new AdvancedLatencyRequestMessage("localhost", _fixture.Server.Port));
            var body = (await response).ResponseBody;
            await OnMain(() => manager.Disconnect(DisconnectReason.UserRequest));

            // The reply body must parse as a JSON array of the server's connections, and at least
            // one entry must use the expected proxy protocol.
            var connections = JsonDocument.Parse(body).RootElement.EnumerateArray();
            Assert.Contains("uproxy-v1", connections.Select(connection => connection.GetProperty("ProxyProtocol").GetString()));
            var handlers = container.Resolve<IFactory<ILogger, IAdvancedLatencyInboundRequestHandler>>();
            // The handler factory returns a new handler for each logger.
            Assert.NotSame(handlers.Create(LoggerFactory.GetClassLogger("first")), handlers.Create(LoggerFactory.GetClassLogger("second")));
            var generator = container.Resolve<IAdvancedLatencyInfoHttpRequestGenerator>();
            // An IPv6 host is written in square brackets, followed by the port, in the Host
            // header.
            Assert.Contains("\r\nHost: [2001:db8::1]:443\r\n", generator.GenerateHttpRequest("2001:db8::1", 443));
        }

        /// <summary>
        /// The regular chains with a ping handler, built as the pipeline factories build theirs.
        /// </summary>
        private static IPipeline PingPipeline(ModuleContainer container, IInboundHandler final)
        {
            var loggerFactory = LoggerFactory.GetLoggerFactory("ping");
            var handlers = container.Resolve<IConnectionPipelineHandlerFactory>();
            var mapper = container.Resolve<IProtoMessageMapper>();
            // The enqueue handler sits first on both chains and is given the thread-pool
            // scheduler.
            var enqueue = new EnqueueHandler(container.Resolve<ITaskSchedulersProvider>().ThreadPool, loggerFactory.GetLogger<EnqueueHandler>());
            var ping = new PingHandler(container.Resolve<IStopwatchFactory>(), container.Resolve<IPingResponseFactory>());
            // Order matters. Outbound, the ping handler sees requests before they are mapped to
            // ProtoMessages and bytes. Inbound, it sits after the handshake and decoding, so it
            // sees decoded replies, and before the read loop and final handler, which is where the
            // test expects the PingResponse.
            var pipeline = PipelineBuilder.Create()
                .AddOutboundStreamHandler(enqueue)
                .AddOutboundStreamHandler(ping)
                .AddOutboundStreamHandler(container.Resolve<IFactory<IProtoMessageMapper, ILogger, IProtoToProtoMessageHandler>>()
                    .Create(mapper, loggerFactory.GetLogger<ProtoToProtoMessageHandler>()))
                .AddOutboundStreamHandler(handlers.CreateProtoMessageToBytesHandler())
                .AddInboundStreamHandler(enqueue)
                .AddInboundStreamHandler(handlers.CreateUpgradeToProtobufHandshakeHandler(
                    container.Resolve<ICIdUpgradeToProtobufHandshakeGenerator>(), loggerFactory))
                .AddInboundStreamHandler(handlers.CreateBytesToProtoOrProtoMessageHandler(loggerFactory, false))
                .AddInboundStreamHandler(ping)
                .AddInboundStreamHandler(container.Resolve<IReadLoopInboundHandler>())
                .AddInboundStreamHandler(final)
                .Build(loggerFactory.GetNullLogger());
            // The network channel is attached after Build because its factory takes the built
            // pipeline.
            pipeline.SetNetworkChannel(container.Resolve<INetworkChannelFactory>().Create(pipeline, loggerFactory));
            return pipeline;
        }

        private static Task<T> Received<T>(IFinalInboundHandler final, Func<T, bool> match)
        {
            // RunContinuationsAsynchronously keeps the test's continuation from running inside the
            // pipeline's event raise.
            var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            final.On<T>().Received += message =>
            {
                if (match(message))
                    received.TrySetResult(message);
            };
            // The WaitLimit timeout starts when Received is called, not when the task is awaited.
            return received.Task.WaitAsync(WaitLimit);
        }
    }
}

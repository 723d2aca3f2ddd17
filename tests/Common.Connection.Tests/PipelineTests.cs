/*
 * Checks how PipelineBuilder wires handlers. The outbound and inbound chains each run in the order
 * their handlers were added, the outbound chain ends at the network channel, and a handler can
 * start a message on the other chain from its context. Recorder appends its name to a shared list
 * and forwards, so the list shows the visit order, while RecordingChannel keeps what reaches the
 * end of the outbound chain. The typed-handler test uses InboundTransformer to show that a
 * transformer can emit zero or several messages per input, and that messages of other types pass
 * through untouched.
 */
using System.Collections.Generic;
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Xunit;

namespace Common.Connection.Tests
{
    public class PipelineTests
    {
        /// <summary>
        /// A null logger is enough because the tests read their results from trace lists, not from
        /// log output.
        /// </summary>
        private static readonly ILogger Logger = LoggerFactory.GetLoggerFactory("tests").GetNullLogger();

        [Fact]
        public void HandlersRunInTheOrderAddedAndTheOutboundChainEndsAtTheChannel()
        {
            var trace = new List<string>();
            var channel = new RecordingChannel();
            var pipeline = PipelineBuilder.Create()
                .AddOutboundStreamHandler(new Recorder("out1", trace))
                .AddOutboundStreamHandler(new Recorder("out2", trace))
                .AddInboundStreamHandler(new Recorder("in1", trace))
                .AddInboundStreamHandler(new Recorder("in2", trace))
                .Build(Logger);
            pipeline.SetNetworkChannel(channel);

            var outbound = new StartReadMessage();
            pipeline.SendOutboundStream(outbound);
            pipeline.SendInboundStream(new AuthenticatedMessage());

            // Outbound handlers come first only because the outbound message was sent first;
            // within each chain the order is the add order.
            Assert.Equal(new[] { "out1", "out2", "in1", "in2" }, trace);
            // The exact instance that was sent reaches the channel, and only once.
            Assert.Same(outbound, Assert.Single(channel.Messages));
        }

        [Fact]
        public void ContextsCrossBetweenChainsAtTheHeadOfTheOtherChain()
        {
            var trace = new List<string>();
            var channel = new RecordingChannel();
            var pipeline = PipelineBuilder.Create()
                .AddOutboundStreamHandler(new Recorder("out1", trace))
                .AddInboundStreamHandler(new Recorder("in1", trace))
                .AddInboundStreamHandler(new ConnectToRead())
                .AddInboundStreamHandler(new Recorder("in3", trace))
                .Build(Logger);
            pipeline.SetNetworkChannel(channel);

            // The connect passes in1, then ConnectToRead starts a StartReadMessage on the outbound
            // chain, which runs out1 before in3 sees the forwarded connect. That shows the
            // outbound send completes synchronously inside the handler.
            pipeline.SendInboundStream(new ConnectedMessage(null));

            Assert.Equal(new[] { "in1", "out1", "in3" }, trace);
            Assert.IsType<StartReadMessage>(Assert.Single(channel.Messages));
        }

        [Fact]
        public void TypedHandlersPassOtherTypesOnAndTransformersMayDropOrMultiply()
        {
            var received = new List<IInboundPipelineMessage>();
            var pipeline = PipelineBuilder.Create()
                .AddOutboundStreamHandler(new Recorder("out", new List<string>()))
                .AddInboundStreamHandler(new Doubler())
                .AddInboundStreamHandler(new Sink(received))
                .Build(Logger);

            var other = new AuthenticatedMessage();
            // AuthenticatedMessage is not the transformer's message type, so Doubler passes it on
            // unchanged.
            pipeline.SendInboundStream(other);
            // A null command id makes Doubler yield nothing, so this message never reaches Sink;
            // the next one is yielded twice, giving 1 + 0 + 2 = 3 received.
            pipeline.SendInboundStream(new ReceivedResponseOrEventPipelineMessage("drop", null));
            pipeline.SendInboundStream(new ReceivedResponseOrEventPipelineMessage("keep", "7"));

            Assert.Equal(3, received.Count);
            Assert.Same(other, received[0]);
            Assert.All(received.GetRange(1, 2), m => Assert.Equal("7", ((ReceivedResponseOrEventPipelineMessage)m).CmdId));
        }

        private sealed class RecordingChannel : INetworkChannel
        {
            public List<IOutboundPipelineMessage> Messages { get; } = new List<IOutboundPipelineMessage>();

            public void HandleOutboundStream(IOutboundPipelineMessage message) => Messages.Add(message);
        }

        private sealed class Recorder : IInboundHandler, IOutboundHandler
        {
            private readonly string _name;
            private readonly List<string> _trace;

            public Recorder(string name, List<string> trace)
            {
                _name = name;
                _trace = trace;
            }

            public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
            {
                _trace.Add(_name);
                context.SendInboundStream(message);
            }

            public void HandleOutboundStream(IOutboundHandlerContext context, IOutboundPipelineMessage message)
            {
                _trace.Add(_name);
                context.SendOutboundStream(message);
            }
        }

        /// <summary>
        /// Only ConnectedMessage reaches this override; the base type sorts out the other messages.
        /// </summary>
        private sealed class ConnectToRead : InboundHandler<ConnectedMessage>
        {
            protected override void HandleInboundStream(IInboundHandlerContext context, ConnectedMessage message)
            {
                context.SendOutboundStream(new StartReadMessage());
                context.SendInboundStream(message);
            }
        }

        private sealed class Doubler : InboundTransformer<ReceivedResponseOrEventPipelineMessage>
        {
            protected override IEnumerable<IInboundPipelineMessage> Transform(ReceivedResponseOrEventPipelineMessage message)
            {
                // yield break ends the sequence with no elements, which drops the message.
                if (message.CmdId == null)
                    yield break;
                yield return message;
                yield return message;
            }
        }

        private sealed class Sink : IInboundHandler
        {
            private readonly List<IInboundPipelineMessage> _received;

            public Sink(List<IInboundPipelineMessage> received) => _received = received;

            /// <summary>
            /// Sink does not forward, so it is the end of the inbound chain.
            /// </summary>
            public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message) => _received.Add(message);
        }
    }
}

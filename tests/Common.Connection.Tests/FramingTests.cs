/*
 * Checks the inbound handler that turns raw bytes into typed messages, built without the container
 * from the real mapper and serializer. Each Decode call builds a fresh two-stage pipeline, the
 * decoder followed by a collector of decoded messages, and feeds it chunk by chunk. The decoder
 * must therefore carry partial frames across calls. Frames are produced by the same serializer, so
 * encoding and decoding are checked as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.Services;
using Common.Connection.Handlers;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Http;
using Common.Connection.Implementation;
using Common.Connection.Serialization;
using Core.Connection.Protobuf.Server.Common;
using Core.Framework.Extension;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.FileManagement;
using Xunit;

namespace Common.Connection.Tests
{
    public class FramingTests
    {
        private readonly ProtoMessageSerializer _serializer;
        private readonly ConnectionPipelineHandlerFactory _handlerFactory;

        public FramingTests()
        {
            var mapper = new ProtobufMessageMapper(new ProtoMessageTypesProvider());
            _serializer = new ProtoMessageSerializer(mapper, new BufferPoolService());
            _handlerFactory = new ConnectionPipelineHandlerFactory(new ConnectionBufferFactory(new MemoryStreamService()),
                _serializer, new HttpTextSerializer(), new HostSettings(), mapper);
        }

        [Fact]
        public void FramesSplitAnywhereComeOutAsTypedMessagesWithTheirCommandIds()
        {
            var first = Frame(new ProtoServerTimeRes { ServerTimestamp = 1234 }, "41", 56);
            var second = Frame(new ProtoProxyPingRes(), null, 54);
            // The first byte is the length of the rest of the frame, so this small frame needs
            // only a one-byte length prefix.
            Assert.Equal(first.Length - 1, first[0]);
            Assert.Equal(5, first[1]);

            var stream = first.Concat(second).ToArray();
            // Trying every split point puts the chunk boundary inside a length prefix, inside a
            // body and between the two frames. Each pass decodes with a new pipeline.
            for (var split = 1; split < stream.Length; split++)
            {
                var received = Decode(false, stream[..split], stream[split..]);

                Assert.Equal(2, received.Count);
                Assert.Equal(1234, Assert.IsType<ProtoServerTimeRes>(received[0].ResponseOrEvent).ServerTimestamp);
                Assert.Equal("41", received[0].CmdId);
                Assert.IsType<ProtoProxyPingRes>(received[1].ResponseOrEvent);
                Assert.Null(received[1].CmdId);
            }
        }

        [Fact]
        public void UnknownPayloadTypesAreDroppedAndTheFramesAfterThemStillDecode()
        {
            // Payload type 999 has no mapping. The frame after it must still decode, so the
            // decoder has to skip an unknown frame by its length without losing its place.
            var stream = Frame(new ProtoProxyPingRes(), "1", 999).Concat(Frame(new ProtoProxyPingRes(), "2", 54)).ToArray();

            var received = Decode(false, stream);

            Assert.Equal("2", Assert.Single(received).CmdId);
        }

        [Fact]
        public void AnUndecodablePayloadIsSkippedUnlessTheHandlerIsAskedToThrow()
        {
            var protoMessage = _serializer.WrapInProtoMessage(new ProtoServerTimeRes(), "1", 56);
            // The envelope stays valid while the payload is replaced with bytes that cannot
            // deserialize as the wrapped type.
            protoMessage.Payload = new byte[] { 0x08 };
            var buffer = _serializer.SerializeProtoMessageNew(protoMessage);
            var frame = buffer.Bytes[..buffer.Length];

            // Without shouldThrow, the bad frame yields nothing; with it, a plain Exception
            // carrying this message escapes the pipeline.
            Assert.Empty(Decode(false, frame));
            var exception = Assert.Throws<Exception>(() => Decode(true, frame));
            Assert.Equal("Deserialization failed", exception.Message);
        }

        private byte[] Frame(object message, string cmdId, uint payloadType)
        {
            var buffer = _serializer.SerializeProtoMessageNew(_serializer.WrapInProtoMessage(message, cmdId, payloadType));
            // Only the first Length bytes are taken, since the buffer can be larger than the
            // frame.
            var bytes = buffer.Bytes[..buffer.Length];
            buffer.Dispose();
            return bytes;
        }

        private List<ReceivedResponseOrEventPipelineMessage> Decode(bool shouldThrow, params byte[][] chunks)
        {
            var received = new List<ReceivedResponseOrEventPipelineMessage>();
            var pipeline = PipelineBuilder.Create()
                .AddInboundStreamHandler(_handlerFactory.CreateBytesToProtoOrProtoMessageHandler(
                    LoggerFactory.GetLoggerFactory(nameof(FramingTests)), shouldThrow))
                .AddInboundStreamHandler(new Collector(received))
                .Build(LoggerFactory.GetLoggerFactory(nameof(FramingTests)).GetNullLogger());

            // Each chunk arrives as its own ReceivedBytesMessage, as separate socket reads would.
            foreach (var chunk in chunks)
                pipeline.SendInboundStream(new ReceivedBytesMessage(new PlainBuffer(chunk)));
            return received;
        }

        private sealed class Collector : IInboundHandler
        {
            private readonly List<ReceivedResponseOrEventPipelineMessage> _received;

            public Collector(List<ReceivedResponseOrEventPipelineMessage> received) => _received = received;

            public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
            {
                // Anything other than decoded responses or events is ignored.
                if (message is ReceivedResponseOrEventPipelineMessage response)
                    _received.Add(response);
            }
        }
    }
}

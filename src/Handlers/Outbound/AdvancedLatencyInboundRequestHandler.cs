/*
 * Collects the bytes of one HTTP response as they arrive and, once receiving stops, turns them
 * into an AdvancedLatencyResponseMessage. Received bytes are appended to an in-memory stream. A
 * StoppedReceivingBytesMessage decodes the whole stream through the text serializer, splits off
 * the body and sends it inbound, and a failure or disconnect empties the stream. Every message,
 * handled or not, is then forwarded unchanged to the next inbound handler.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Network;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Http;

using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;

using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Common.Connection.Handlers.Outbound
{
    [Export(typeof(IAdvancedLatencyInboundRequestHandler), InstanceKind.Scoped)]
    public sealed class AdvancedLatencyInboundRequestHandler : IAdvancedLatencyInboundRequestHandler, IInboundHandler
    {
        /// <summary>
        /// Starting capacity only; MemoryStream grows past it as needed.
        /// </summary>
        public const int InitialBufferCapacity = 65535;

        private readonly IHttpResponseSplitter _httpResponseSplitter;
        private readonly IHttpTextSerializer _httpTextSerializer;
        private readonly ILogger _logger;
        private readonly MemoryStream _memoryStream;

        public AdvancedLatencyInboundRequestHandler(IHttpTextSerializer httpTextSerializer, IHttpResponseSplitter httpResponseSplitter, ILogger logger)
        {
            _httpTextSerializer = httpTextSerializer;
            _httpResponseSplitter = httpResponseSplitter;
            _logger = logger;
            _memoryStream = new MemoryStream(InitialBufferCapacity);
        }

        public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
        {
            switch (message)
            {
                case ReceivedBytesMessage receivedBytesMessage:
                    HandleReceiveBytes(receivedBytesMessage);
                    break;

                case StoppedReceivingBytesMessage _:
                    HandleStop(context);
                    break;

                case PipelineFailureMessage _:
                case DisconnectedMessage _:
                    Reset();
                    break;
            }

            // Forwarding happens after handling, so the response message made by HandleStop goes
            // out before the StoppedReceivingBytesMessage itself.
            context.SendInboundStream(message);
        }

        private void Reset()
        {
            _memoryStream.Seek(0, SeekOrigin.Begin);
            // Together with the seek, this empties the stream while MemoryStream keeps its
            // allocated capacity.
            _memoryStream.SetLength(0);
        }

        private void HandleReceiveBytes(ReceivedBytesMessage receivedBytesMessage)
        {
            _logger.Debug("Received data from server, length: " + receivedBytesMessage.Buffer.Length);

            // Only the first Length bytes of the buffer's array are written, not the whole array.
            _memoryStream.Write(receivedBytesMessage.Buffer.Bytes[Range.EndAt(receivedBytesMessage.Buffer.Length)]);
        }

        private void HandleStop(IPipelineHandlerContext context)
        {
            // A stop with nothing received sends no response message.
            if (_memoryStream.Length == 0)
            {
                return;
            }

            _memoryStream.Seek(0, SeekOrigin.Begin);

            var text = _httpTextSerializer.Deserialize(_memoryStream.ToArray());

            var (_, body) = _httpResponseSplitter.Split(text);
            // A response with no blank-line separator gives a null body, which is thrown to the
            // caller as an error.
            if (body == null)
            {
                throw new InvalidOperationException("Response body could not be null");
            }

            _logger.Debug("Received response: " + body);

            context.SendInboundStream(new AdvancedLatencyResponseMessage(body));
        }
    }
}

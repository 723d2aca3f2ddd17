/*
 * Converts between protobuf objects, ProtoMessage envelopes and framed byte buffers. Outbound, an
 * object is wrapped into a ProtoMessage, and SerializeProtoMessageNew serializes it into a rented
 * buffer with a length prefix and the envelope's own payload type. Inbound,
 * DeserializeProtoObjectNew reads that framing back and uses the mapper to choose the target type,
 * while DeserializeProtoObject unpacks an already-parsed envelope. Failures on the inbound path
 * are rethrown with a message describing the bytes and whatever type information was already
 * known.
 */
using System;
using System.IO;

using Common.Connection.Connection.Services;
using Common.Domain.Application;

using Core.Connection.Protobuf.Common;
using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Base128;

namespace Common.Connection.Serialization
{
    [Export(typeof(IProtoMessageSerializer))]
    public class ProtoMessageSerializer : IProtoMessageSerializer
    {
        private static readonly ILogger _logger = LoggerFactory.GetClassLogger(nameof(ProtoMessageSerializer));

        private readonly IBufferPoolService _bufferPoolService;
        private readonly IProtoMessageMapper _protoMessageMapper;
        /// <summary>
        /// Payload type of the ProtoMessage envelope itself, asked of the mapper once and then
        /// reused for every frame.
        /// </summary>
        private readonly Lazy<uint> _protoMessagePayloadType;

        public ProtoMessageSerializer(
            IProtoMessageMapper protoMessageMapper, IBufferPoolService bufferPoolService)
        {
            _protoMessageMapper = protoMessageMapper;
            _bufferPoolService = bufferPoolService;
            _protoMessagePayloadType = new Lazy<uint>(
                () => _protoMessageMapper.GetPayloadTypeForMessage(new ProtoMessage()));
        }

        /// <summary>
        /// Forces the lazy lookup early, so a mapping problem surfaces at setup rather than on the
        /// first send.
        /// </summary>
        public void InitializeMappings()
        {
            _ = _protoMessagePayloadType.Value;
        }

        /// <summary>
        /// Frame layout: [length][envelope payload type][serialized ProtoMessage], both prefixes in
        /// base-128. The length counts the type prefix and body but not itself. Example: a 300-byte
        /// body with a 1-byte type prefix gives a length of 301, whose base-128 form takes 2 bytes,
        /// so bufferSize is 1 + 2 + 300 = 303.
        /// </summary>
        public IBuffer SerializeProtoMessageNew(ProtoMessage protoMessage)
        {
            byte[] protoMessageWithoutPrefix = SerializeProtoMessageWithoutPrefix(protoMessage);

            byte[] payloadTypePrefix = Base128Helper.GetVariantBytes((int)_protoMessagePayloadType.Value);
            byte[] lengthPrefix = Base128Helper.GetVariantBytes(protoMessageWithoutPrefix.Length + payloadTypePrefix.Length);

            int bufferSize = payloadTypePrefix.Length + lengthPrefix.Length + protoMessageWithoutPrefix.Length;

            // The caller receives the rented buffer and is responsible for what happens to it
            // afterwards; the copies below fill its first bufferSize bytes.
            IBuffer buffer = _bufferPoolService.Rent(bufferSize);

            Array.Copy(lengthPrefix, buffer.Bytes, lengthPrefix.Length);
            Array.Copy(payloadTypePrefix, 0, buffer.Bytes, lengthPrefix.Length, payloadTypePrefix.Length);
            Array.Copy(protoMessageWithoutPrefix, 0, buffer.Bytes, payloadTypePrefix.Length + lengthPrefix.Length, protoMessageWithoutPrefix.Length);

            return buffer;
        }

        /// <summary>
        /// An envelope without a payload yields a fresh default instance of messageType, which
        /// therefore needs a parameterless constructor.
        /// </summary>
        public object DeserializeProtoObject(ProtoMessage message, Type messageType)
        {
            if (message.ShouldSerializePayload())
            {
                try
                {
                    using (var stream = new MemoryStream(message.Payload))
                    {
                        return ThreadSafeProtoSerializer.Deserialize(messageType, stream);
                    }
                }
                catch (Exception exception)
                {
                    throw new Exception(CreateLogMessageService.CreateDeserializeErrorMessage(message.Payload, null, messageType), exception);
                }
            }

            return Activator.CreateInstance(messageType);
        }

        /// <summary>
        /// Expects the framing written by SerializeProtoMessageNew: the length varint is read and
        /// discarded, and the payload type selects the type for the rest of the stream.
        /// </summary>
        public object DeserializeProtoObjectNew(byte[] message)
        {
            int? payloadType = null;
            Type messageType = null;
            try
            {
                using (var stream = new MemoryStream(message))
                {
                    ProtoBuf.ProtoReader.DirectReadVarintInt32(stream);
                    payloadType = ProtoBuf.ProtoReader.DirectReadVarintInt32(stream);
                    messageType = _protoMessageMapper.GetTypeByPayloadType((uint)payloadType);

                    return ThreadSafeProtoSerializer.Deserialize(messageType, stream);
                }
            }
            catch (Exception exception)
            {
                // payloadType and messageType stay null when the failure happens before they are
                // read, and the error message reflects how far parsing got.
                throw new Exception(CreateLogMessageService.CreateDeserializeErrorMessage(message, payloadType, messageType), exception);
            }
        }

        /// <summary>
        /// Serializes the object itself into Payload and tags it with the caller's command id and
        /// payload type; the payload type is not checked against the object.
        /// </summary>
        public ProtoMessage WrapInProtoMessage(object protoObject, string cmdId, uint payloadType)
        {
            var protoMessage = new ProtoMessage();

            using (var messageStream = new MemoryStream())
            {
                ThreadSafeProtoSerializer.Serialize(messageStream, protoObject);
                protoMessage.Payload = messageStream.ToArray();
                protoMessage.ClientMsgId = cmdId;
                protoMessage.PayloadType = payloadType;
            }

            return protoMessage;
        }

        private byte[] SerializeProtoMessageWithoutPrefix(ProtoMessage protoMessage)
        {
            using (var protoMemoryStream = new MemoryStream())
            {
                ThreadSafeProtoSerializer.Serialize(protoMemoryStream, protoMessage);
                return protoMemoryStream.ToArray();
            }
        }
    }
}

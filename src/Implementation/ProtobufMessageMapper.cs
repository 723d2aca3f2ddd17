/*
 * Resolves payload types to message types and back for the serializer. The mapping is taken from
 * the provider once at construction, and each lookup delegates to it.
 */
using System;

using Core.Connection.Protobuf.Common;
using Core.Container.Attributes;

namespace Common.Connection.Implementation
{
    [Export(typeof(IProtoMessageMapper), InstanceKind.Contextual)]
    public class ProtobufMessageMapper : IProtoMessageMapper
    {
        private readonly ProtobufTypesMapping _payloadTypeToType;

        public ProtobufMessageMapper(IProtoMessageTypesProvider protoMessageTypesProvider)
        {
            _payloadTypeToType = protoMessageTypesProvider.GetMapping();
        }

        /// <summary>
        /// Throws InvalidOperationException from the mapping when no module knows the payload type;
        /// call Contains first to test.
        /// </summary>
        public Type GetTypeByPayloadType(uint payloadType)
        {
            return _payloadTypeToType[payloadType];
        }

        /// <summary>
        /// The cast fails for messages that are not IHasPayloadType; HasPayloadType lets callers
        /// check beforehand.
        /// </summary>
        public uint GetPayloadTypeForMessage(object message)
        {
            return ((IHasPayloadType)message).PayloadType;
        }

        public bool HasPayloadType(object message)
        {
            return message is IHasPayloadType;
        }

        public bool Contains(uint payloadType)
        {
            return _payloadTypeToType.ContainsPayloadType(payloadType);
        }
    }
}

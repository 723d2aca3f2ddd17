/*
 * Resolves payload types by asking each module in the given order and returning the first non-null
 * type. If two modules claim the same payload type, the earlier one wins. Nothing is cached, so
 * each lookup scans the modules again. With no modules, every lookup fails.
 */
namespace Common.Connection
{
    using System;

    using Core.Connection.Protobuf.Common;

    public class ProtobufTypesMapping
    {
        private readonly IProtobufTypesMapModule[] _modules;

        public ProtobufTypesMapping(params IProtobufTypesMapModule[] modules)
        {
            _modules = modules;
        }

        /// <summary>
        /// Unknown payload types throw, with the number in the message; ContainsPayloadType is the
        /// non-throwing test.
        /// </summary>
        public Type this[uint payloadType] =>
            TryGetType(payloadType) ?? throw new InvalidOperationException($"Protobuf message type not found for: {payloadType}");

        private Type TryGetType(uint payloadType)
        {
            foreach (IProtobufTypesMapModule protobufTypesMapModule in _modules)
            {
                Type type = protobufTypesMapModule.TryGetProtoTypeFor(payloadType);
                if (type != null)
                {
                    return type;
                }
            }

            return null;
        }

        public bool ContainsPayloadType(uint payloadType)
        {
            return TryGetType(payloadType) != null;
        }
    }
}

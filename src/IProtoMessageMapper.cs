/*
 * Looks up a message Type by uint payload type and a payload type by message, and tests either.
 */
using System;

namespace Common.Connection
{
    public interface IProtoMessageMapper
    {
        Type GetTypeByPayloadType(uint payloadType);

        uint GetPayloadTypeForMessage(object message);

        bool HasPayloadType(object message);

        bool Contains(uint payloadType);
    }
}

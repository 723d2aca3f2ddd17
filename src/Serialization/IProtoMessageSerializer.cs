/*
 * Wraps payload objects in a ProtoMessage with a command id and payload type, writes a
 * ProtoMessage to an IBuffer, and reads a payload back by a given Type or from raw bytes.
 */
using System;
using Common.Connection.Connection.Services;
using Core.Connection.Protobuf.Common;

namespace Common.Connection.Serialization
{
    public interface IProtoMessageSerializer
    {
        IBuffer SerializeProtoMessageNew(ProtoMessage protoMessage);

        object DeserializeProtoObject(ProtoMessage message, Type messageType);

        object DeserializeProtoObjectNew(byte[] message);

        ProtoMessage WrapInProtoMessage(object protoObject, string cmdId, uint payloadType);
    }
}

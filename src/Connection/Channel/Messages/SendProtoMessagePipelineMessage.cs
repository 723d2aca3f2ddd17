using Core.Connection.Protobuf.Common;

namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// A request wrapped in its envelope, ready to be framed.
    /// </summary>
    public record SendProtoMessagePipelineMessage(ProtoMessage ProtoMessage) : IOutboundPipelineMessage
    {
    }
}

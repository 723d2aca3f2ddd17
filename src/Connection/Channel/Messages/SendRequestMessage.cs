namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// A protocol request and the command id its reply will carry; null for none.
    /// </summary>
    public record SendRequestMessage(object ProtoRequest, string CmdId = null) : IOutboundPipelineMessage
    {
    }
}

namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// A decoded response or event, with the command id of the request it answers.
    /// </summary>
    public record ReceivedResponseOrEventPipelineMessage(object ResponseOrEvent, string CmdId) : IInboundPipelineMessage
    {
    }
}

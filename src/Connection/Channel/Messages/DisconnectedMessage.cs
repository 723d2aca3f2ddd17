namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// The connection is closed.
    /// </summary>
    public record DisconnectedMessage : IInboundPipelineMessage
    {
    }
}

namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// The server closed its side of the connection; no more bytes follow.
    /// </summary>
    public record StoppedReceivingBytesMessage : IInboundPipelineMessage
    {
    }
}

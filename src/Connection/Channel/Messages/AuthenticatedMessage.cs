namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// The TLS handshake with the server has completed.
    /// </summary>
    public record AuthenticatedMessage : IInboundPipelineMessage
    {
    }
}

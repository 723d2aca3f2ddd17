namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// A read failed in a way that lets the next read go ahead.
    /// </summary>
    public record NonFatalReadExceptionMessage : IInboundPipelineMessage
    {
    }
}

using System;

namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// A handler or the channel failed; nothing but final messages pass after it.
    /// </summary>
    public record PipelineFailureMessage(Exception Exception) : IInboundPipelineMessage
    {
    }
}

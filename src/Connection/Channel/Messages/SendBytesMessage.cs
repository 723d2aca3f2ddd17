using System;
using Common.Connection.Connection.Services;

namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// Bytes for the channel to write; the buffer is released once written.
    /// </summary>
    public record SendBytesMessage(IBuffer Buffer) : IOutboundPipelineMessage, IDisposable
    {
        public void Dispose()
        {
            Buffer.Dispose();
        }
    }
}

using System;
using Common.Connection.Connection.Services;

namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// Bytes read from the network, in a pooled buffer.
    /// </summary>
    public record ReceivedBytesMessage(IBuffer Buffer) : IInboundPipelineMessage, IDisposable
    {
        public void Dispose()
        {
            Buffer.Dispose();
        }
    }
}

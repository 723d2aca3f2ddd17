using System;

namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// Tells the channel that the inbound chain is done with the received bytes.
    /// </summary>
    public record ReceivedBytesHandledMessage(ReceivedBytesMessage ReceivedBytesMessage) : IOutboundPipelineMessage, IDisposable
    {
        public void Dispose()
        {
            ReceivedBytesMessage.Dispose();
        }
    }
}

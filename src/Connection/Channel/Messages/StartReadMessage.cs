namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// Asks the channel for one read from the network.
    /// </summary>
    public record StartReadMessage : IOutboundPipelineMessage
    {
    }
}

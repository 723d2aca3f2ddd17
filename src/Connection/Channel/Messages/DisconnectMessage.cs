namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// Asks the channel to close the connection.
    /// </summary>
    public record DisconnectMessage : IOutboundPipelineMessage
    {
    }
}

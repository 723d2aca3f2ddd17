namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// Asks the channel to connect to the end point and authenticate over TLS.
    /// </summary>
    public record ConnectToEndPointMessage(ConnectionEndPoint EndPoint) : IOutboundPipelineMessage
    {
    }
}

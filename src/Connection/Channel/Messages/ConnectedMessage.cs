namespace Common.Connection.Connection.Channel.Messages
{
    /// <summary>
    /// The socket is connected to the end point.
    /// </summary>
    public record ConnectedMessage(ConnectionEndPoint RemoteEndPoint) : IInboundPipelineMessage
    {
    }
}

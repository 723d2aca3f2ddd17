namespace Common.Connection.Connection.Pipelines
{
    /// <summary>
    /// Lets a handler pass a message on: inbound to the next inbound link, outbound to the next
    /// outbound link, whichever chain the handler sits in.
    /// </summary>
    public interface IPipelineHandlerContext
    {
        void SendInboundStream(Channel.IInboundPipelineMessage message);

        void SendOutboundStream(Channel.IOutboundPipelineMessage message);
    }
}

using JetBrains.Annotations;

namespace Common.Connection.Connection.Pipelines
{
    /// <summary>
    /// One link of the outbound chain. It pairs a handler with the link after it.
    /// </summary>
    internal class OutboundHandlerContext : IOutboundHandlerContext
    {
        private readonly IOutboundHandler _myHandler;
        private readonly IPipeline _pipeline;

        [CanBeNull] private OutboundHandlerContext _nextHandler;

        public OutboundHandlerContext(IPipeline pipeline, IOutboundHandler myHandler)
        {
            _pipeline = pipeline;
            _myHandler = myHandler;
        }

        [CanBeNull]
        public OutboundHandlerContext NextHandler
        {
            set => _nextHandler = value;
        }

        public void SendOutboundStream(Channel.IOutboundPipelineMessage message)
        {
            // Until the channel is set, the last link has no next link and drops what it passes on.
            _nextHandler?.Invoke(message);
        }

        public void SendInboundStream(Channel.IInboundPipelineMessage message)
        {
            // Inbound messages sent from an outbound handler start at the head of the inbound chain.
            _pipeline.SendInboundStream(message);
        }

        public void Invoke(Channel.IOutboundPipelineMessage message)
        {
            _myHandler.HandleOutboundStream(this, message);
        }

        public override string ToString()
        {
            return _myHandler.ToString();
        }
    }
}

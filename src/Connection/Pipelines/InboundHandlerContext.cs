/*
 * Links one inbound handler into a singly linked chain. Invoke passes a message to the wrapped
 * handler along with this context, and the handler then calls SendInboundStream to reach the next
 * context or SendOutboundStream to send a message into the head of the pipeline's outbound chain.
 */
using JetBrains.Annotations;

namespace Common.Connection.Connection.Pipelines
{
    internal class InboundHandlerContext : IInboundHandlerContext
    {
        private readonly IInboundHandler _myHandler;
        private readonly IPipeline _pipeline;

        [CanBeNull] private InboundHandlerContext _nextHandler;

        public InboundHandlerContext(IPipeline pipeline, IInboundHandler myHandler)
        {
            _pipeline = pipeline;
            _myHandler = myHandler;
        }

        [NotNull]
        public InboundHandlerContext NextHandler
        {
            set => _nextHandler = value;
        }

        public void SendInboundStream(Channel.IInboundPipelineMessage message)
        {
            // The last context has no next handler, so a message it forwards is silently dropped.
            _nextHandler?.Invoke(message);
        }

        public void SendOutboundStream(Channel.IOutboundPipelineMessage message)
        {
            _pipeline.SendOutboundStream(message);
        }

        public void Invoke(Channel.IInboundPipelineMessage message)
        {
            _myHandler.HandleInboundStream(this, message);
        }

        public override string ToString()
        {
            return _myHandler.ToString();
        }
    }
}

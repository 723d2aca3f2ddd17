/*
 * Replaces each inbound message of the handled type with zero or more messages and forwards each
 * result, in order, to the next handler; an empty sequence drops the message.
 */
using System.Collections.Generic;

namespace Common.Connection.Connection.Pipelines
{
    public abstract class InboundTransformer<TMessage> : InboundHandler<TMessage>
        where TMessage : class, Channel.IInboundPipelineMessage
    {
        protected abstract IEnumerable<Channel.IInboundPipelineMessage> Transform(TMessage message);

        protected override void HandleInboundStream(IInboundHandlerContext context, TMessage message)
        {
            foreach (var transformedMessage in Transform(message))
                context.SendInboundStream(transformedMessage);
        }
    }
}

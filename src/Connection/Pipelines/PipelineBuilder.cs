/*
 * Collects inbound and outbound handlers in registration order. Build creates a fresh Pipeline and
 * adds the handlers in that same order, inbound first. The network channel is not attached here,
 * so the built pipeline has no terminal outbound context until SetNetworkChannel is called on it.
 */
using System.Collections.Generic;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Connection.Pipelines
{
    public class PipelineBuilder : IPipelineBuilder
    {
        private readonly LinkedList<IInboundHandler> _inboundStreamHandlers = new LinkedList<IInboundHandler>();

        private readonly LinkedList<IOutboundHandler> _outboundStreamHandlers = new LinkedList<IOutboundHandler>();

        /// <summary>
        /// The private constructor and explicit interface methods mean the builder is only reached
        /// through Create, as an IPipelineBuilder.
        /// </summary>
        private PipelineBuilder()
        {
        }

        IPipelineBuilder IPipelineBuilder.AddOutboundStreamHandler(IOutboundHandler handler)
        {
            _outboundStreamHandlers.AddLast(handler);
            return this;
        }

        IPipelineBuilder IPipelineBuilder.AddInboundStreamHandler(IInboundHandler handler)
        {
            _inboundStreamHandlers.AddLast(handler);
            return this;
        }

        IPipeline IPipelineBuilder.Build(ILogger logger)
        {
            var pipeline = new Pipeline(logger);
            foreach (var inboundStreamHandler in _inboundStreamHandlers)
                pipeline.AddInboundStreamHandler(inboundStreamHandler);

            foreach (var outboundStreamHandler in _outboundStreamHandlers)
                pipeline.AddOutboundStreamHandler(outboundStreamHandler);

            return pipeline;
        }

        public static IPipelineBuilder Create()
        {
            return new PipelineBuilder();
        }
    }
}

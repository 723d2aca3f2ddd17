/*
 * Holds two ordered chains of handler contexts, one inbound and one outbound, and starts each
 * message at the head of its chain. Adding a handler appends a context and points the previous
 * tail at it, so messages visit handlers in the order they were added. The outbound chain ends in
 * a context that hands messages to the network channel. That terminal context exists only after
 * SetNetworkChannel, which needs at least one outbound handler already added.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Framework.Extension.Application.Instrumentation.Log;
using JetBrains.Annotations;

namespace Common.Connection.Connection.Pipelines
{
    public sealed class Pipeline : IPipeline
    {
        private readonly ILogger _logger;

        private readonly LinkedList<InboundHandlerContext> _inboundStreamContexts =
            new LinkedList<InboundHandlerContext>();

        private readonly LinkedList<OutboundHandlerContext> _outboundStreamContexts =
            new LinkedList<OutboundHandlerContext>();

        /// <summary>
        /// Terminal outbound context wrapping the network channel; null until SetNetworkChannel is
        /// called.
        /// </summary>
        [CanBeNull] private OutboundHandlerContext _channelHandlerContext;

        private Channel.INetworkChannel _networkChannel;

        public Pipeline(ILogger logger)
        {
            _logger = logger;
        }

        public void SetNetworkChannel(Channel.INetworkChannel networkChannel)
        {
            _networkChannel = networkChannel;
            _channelHandlerContext =
                new OutboundHandlerContext(this, new NetworkChannelAsOutboundHandler(_networkChannel));
            // Links the current outbound tail to the channel context; with no outbound handlers
            // Last is null and this access throws.
            _outboundStreamContexts.Last.Value.NextHandler = _channelHandlerContext;
        }

        public void SendOutboundStream(Channel.IOutboundPipelineMessage message)
        {
            // Outbound messages sent from inbound handler contexts also enter here, so they pass
            // through every outbound handler before reaching the channel.
            _outboundStreamContexts.First.Value.Invoke(message);
        }

        public void SendInboundStream(Channel.IInboundPipelineMessage message)
        {
            _inboundStreamContexts.First.Value.Invoke(message);
        }

        public void AddOutboundStreamHandler(IOutboundHandler handler)
        {
            // A handler added after SetNetworkChannel already points at the channel context;
            // before that call this is null until the next add or SetNetworkChannel relinks the
            // tail.
            var outboundStreamHandlerContext = new OutboundHandlerContext(this, handler)
                {NextHandler = _channelHandlerContext};

            var last = _outboundStreamContexts.Last;
            var handlerType = handler.GetType().Name;

            if (last != null)
            {
                _logger.Debug("Added outboundStream handler " + handlerType);
                last.Value.NextHandler = outboundStreamHandlerContext;
            }
            else
            {
                _logger.Debug("Added outboundStream handler " + handlerType);
            }

            _outboundStreamContexts.AddLast(outboundStreamHandlerContext);
        }

        public void AddInboundStreamHandler(IInboundHandler handler)
        {
            var inboundStreamHandlerContext = new InboundHandlerContext(this, handler);

            var last = _inboundStreamContexts.Last;
            var handlerType = handler.GetType().Name;

            if (last != null)
            {
                _logger.Debug("Added inboundStream handler " + handlerType);
                last.Value.NextHandler = inboundStreamHandlerContext;
            }
            else
            {
                _logger.Debug("Added inboundStream handler " + handlerType);
            }

            _inboundStreamContexts.AddLast(inboundStreamHandlerContext);
        }

        public override string ToString()
        {
            return
                $"OutboundStream [{string.Join(", ", _outboundStreamContexts)}], InboundStream [{string.Join(", ", _inboundStreamContexts)}]";
        }

        /// <summary>
        /// Adapts the channel to the outbound handler interface; it never forwards to another
        /// context, so it always ends the outbound chain.
        /// </summary>
        private class NetworkChannelAsOutboundHandler : IOutboundHandler
        {
            private readonly Channel.INetworkChannel _networkChannel;

            public NetworkChannelAsOutboundHandler(Channel.INetworkChannel networkChannel)
            {
                _networkChannel = networkChannel;
            }

            public void HandleOutboundStream(IOutboundHandlerContext context, Channel.IOutboundPipelineMessage message)
            {
                _networkChannel.HandleOutboundStream(message);
            }
        }
    }
}

/*
 * Exported as INetworkChannelFactory. The socket factory, buffer pool and bytes-received event
 * source come from the container once, and every channel created here shares them.
 */
using Common.Connection.Connection.Factories;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.Services;
using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Connection.Channel
{
    [Export(typeof(INetworkChannelFactory))]
    public class NetworkChannelFactory : INetworkChannelFactory
    {
        private readonly ISocketFactory _socketFactory;
        private readonly IBufferPoolService _bufferPoolService;
        private readonly ISocketBytesReceivedEventSource _socketBytesReceivedEventSource;

        public NetworkChannelFactory(ISocketFactory socketFactory, IBufferPoolService bufferPoolService,
            ISocketBytesReceivedEventSource socketBytesReceivedEventSource)
        {
            _socketFactory = socketFactory;
            _bufferPoolService = bufferPoolService;
            _socketBytesReceivedEventSource = socketBytesReceivedEventSource;
        }

        /// <summary>
        /// Each call returns a new channel for the given pipeline. Its logger is taken from the
        /// caller's LoggerFactory under the NetworkChannel type.
        /// </summary>
        public INetworkChannel Create(IPipeline pipeline, LoggerFactory loggerFactory)
        {
            return new NetworkChannel(pipeline, _socketFactory, _bufferPoolService, _socketBytesReceivedEventSource,
                loggerFactory.GetLogger<NetworkChannel>());
        }
    }
}

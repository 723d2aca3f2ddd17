/*
 * Builds a minimal pipeline for advanced latency measurement on the server-proxy path. It has no
 * protobuf handshake, decoding, encoding or message logging, only queueing, the advanced latency
 * request handlers, the read loop and the caller's final handler. Each Create call asks its
 * factories for latency and read-loop handlers, builds the pipeline, then creates the network
 * channel from it and attaches that channel before returning.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Handlers;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Handlers.InboundAndOutbound.ReadLoop;
using Common.Connection.Handlers.Outbound;
using Common.Connection.Log;
using Core.Container;
using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Tasks;

namespace Common.Connection.Connection.PipelineFactories;

[Export(InstanceKind.Create, typeof(IServerProxyAdvancedLatencyMeasurePipelineFactory))]
public sealed class ServerProxyAdvancedLatencyMeasurePipelineFactory : IServerProxyAdvancedLatencyMeasurePipelineFactory
{
    private readonly INetworkChannelFactory _networkChannelFactory;
    private readonly IFactory<IReadLoopInboundHandler> _readLoopInboundOutboundHandlerFactory;
    private readonly IFactory<ILogger, IAdvancedLatencyInboundRequestHandler> _advancedLatencyInboundRequestHandlerFactory;
    private readonly IFactory<ILogger, IAdvancedLatencyOutboundRequestHandler> _advancedLatencyOutboundRequestHandlerFactory;
    private readonly ITaskSchedulersProvider _taskSchedulersProvider;

    public ServerProxyAdvancedLatencyMeasurePipelineFactory(
        ITaskSchedulersProvider taskSchedulersProvider,
        INetworkChannelFactory networkChannelFactory,
        IFactory<IReadLoopInboundHandler> readLoopInboundOutboundHandlerFactory,
        IFactory<ILogger, IAdvancedLatencyInboundRequestHandler> advancedLatencyInboundRequestHandlerFactory,
        IFactory<ILogger, IAdvancedLatencyOutboundRequestHandler> advancedLatencyOutboundRequestHandlerFactory)
    {
        _taskSchedulersProvider = taskSchedulersProvider;
        _networkChannelFactory = networkChannelFactory;
        _readLoopInboundOutboundHandlerFactory = readLoopInboundOutboundHandlerFactory;
        _advancedLatencyInboundRequestHandlerFactory = advancedLatencyInboundRequestHandlerFactory;
        _advancedLatencyOutboundRequestHandlerFactory = advancedLatencyOutboundRequestHandlerFactory;
    }
    
    public IPipeline Create(IInboundHandler finalHandler, LoggerFactory loggerFactory)
    {
        // The pipeline itself is built with the null logger. The queueing and latency handlers
        // still receive named loggers from the same loggerFactory.
        var logger = loggerFactory.GetNullLogger();

        // This single EnqueueHandler is registered in both chains, on the thread-pool scheduler.
        var enqueueHandler = new EnqueueHandler(_taskSchedulersProvider.ThreadPool, loggerFactory.GetLogger<EnqueueHandler>());

        var readLoopInboundOutboundHandler = _readLoopInboundOutboundHandlerFactory.Create();
        var advancedLatencyOutboundRequestHandler = _advancedLatencyOutboundRequestHandlerFactory.Create(loggerFactory.GetLogger<IAdvancedLatencyOutboundRequestHandler>());
        var advancedLatencyInboundRequestHandler = _advancedLatencyInboundRequestHandlerFactory.Create(loggerFactory.GetLogger<IAdvancedLatencyInboundRequestHandler>());

        // The outbound chain holds only queueing and the outbound latency handler, so nothing sent
        // here passes through a proto encoder in this pipeline.
        var pipelineBuilder = PipelineBuilder.Create()
            .AddOutboundStreamHandler(enqueueHandler)
            .AddOutboundStreamHandler(advancedLatencyOutboundRequestHandler);

        // Inbound traffic goes through the inbound latency handler before the read loop and
        // finalHandler.
        pipelineBuilder
            .AddInboundStreamHandler(enqueueHandler)
            .AddInboundStreamHandler(advancedLatencyInboundRequestHandler)
            .AddInboundStreamHandler(readLoopInboundOutboundHandler)
            .AddInboundStreamHandler(finalHandler);

        var pipeline = pipelineBuilder.Build(logger);

        // The channel factory takes the already built pipeline, and the channel is then set back
        // on it, closing the two-way link.
        var networkChannel = _networkChannelFactory.Create(pipeline, loggerFactory);
        pipeline.SetNetworkChannel(networkChannel);

        return pipeline;
    }
}

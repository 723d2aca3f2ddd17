/*
 * Builds a CId pipeline for proxy latency measurement. It matches the main CId pipeline except in
 * the inbound chain, which leaves out received-message logging and main-thread dispatch, so no
 * step here hands finalHandler's work to the main thread. The network channel is created from the
 * built pipeline and attached before the pipeline is returned. The message mapper is built once in
 * the constructor and shared across every pipeline this factory creates.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Handlers;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Handlers.InboundAndOutbound.ReadLoop;
using Common.Connection.Handlers.Outbound;
using Common.Connection.Handlers.Outbound.Handshake;
using Common.Connection.Log;
using Core.Container;
using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Tasks;

namespace Common.Connection.Connection.PipelineFactories;

[Export(InstanceKind.Create, typeof(ICIdProxyLatencyMeasurePipelineFactory))]
public class CIdProxyLatencyMeasurePipelineFactory : ICIdProxyLatencyMeasurePipelineFactory
{
    private readonly INetworkChannelFactory _networkChannelFactory;
    private readonly IConnectionPipelineHandlerFactory _pipelineHandlerFactory;
    private readonly IProtoMessageMapper _protoMessageMapper;
    private readonly IProtoObjectLogger _protoObjectLogger;
    private readonly IFactory<IProtoMessageMapper, ILogger, IProtoToProtoMessageHandler> _protoToProtoMessageHandlerFactory;
    private readonly IFactory<IReadLoopInboundHandler> _readLoopInboundOutboundHandlerFactory;
    private readonly ICIdUpgradeToProtobufHandshakeGenerator _upgradeToProtobufHandshakeGenerator;
    private readonly ITaskSchedulersProvider _taskSchedulersProvider;

    public CIdProxyLatencyMeasurePipelineFactory(
        IFactory<IProtoMessageTypesProvider, IProtoMessageMapper> protoMessageMapperFactory,
        IProtoObjectLogger protoObjectLogger,
        ITaskSchedulersProvider taskSchedulersProvider,
        IFactory<IProtoMessageMapper, ILogger, IProtoToProtoMessageHandler> protoToProtoMessageHandlerFactory,
        INetworkChannelFactory networkChannelFactory,
        IConnectionPipelineHandlerFactory pipelineHandlerFactory,
        IProtoMessageTypesProvider protoMessageTypesProvider,
        IFactory<IReadLoopInboundHandler> readLoopInboundOutboundHandlerFactory,
        ICIdUpgradeToProtobufHandshakeGenerator upgradeToProtobufHandshakeGenerator
    )
    {
        // Built once from the injected message types provider. The sent-message logger and the
        // type-mapping handler of each pipeline both use this same mapper.
        _protoMessageMapper = protoMessageMapperFactory.Create(protoMessageTypesProvider);
        _protoObjectLogger = protoObjectLogger;
        _taskSchedulersProvider = taskSchedulersProvider;
        _protoToProtoMessageHandlerFactory = protoToProtoMessageHandlerFactory;
        _networkChannelFactory = networkChannelFactory;
        _pipelineHandlerFactory = pipelineHandlerFactory;
        _readLoopInboundOutboundHandlerFactory = readLoopInboundOutboundHandlerFactory;
        _upgradeToProtobufHandshakeGenerator = upgradeToProtobufHandshakeGenerator;
    }

    public IPipeline Create(IInboundHandler finalHandler, LoggerFactory loggerFactory)
    {
        var sentMessageLogHandler = new SentMessageLogHandler(_protoMessageMapper, loggerFactory, _protoObjectLogger);
        var messageTypeMappingHandler = _protoToProtoMessageHandlerFactory.Create(_protoMessageMapper, loggerFactory.GetLogger<ProtoToProtoMessageHandler>());
        // The same EnqueueHandler is added to the outbound and the inbound chain, so both
        // directions pass through one object created on the thread-pool scheduler.
        var enqueueHandler = new EnqueueHandler(_taskSchedulersProvider.ThreadPool, loggerFactory.GetLogger<EnqueueHandler>());
        var protoDecoderHandler = _pipelineHandlerFactory.CreateBytesToProtoOrProtoMessageHandler(loggerFactory, false);

        var protoMessageToBytesHandler = _pipelineHandlerFactory.CreateProtoMessageToBytesHandler();

        var readLoopInboundOutboundHandler = _readLoopInboundOutboundHandlerFactory.Create();

        // The outbound sequence matches the main CId pipeline, with the bytes encoder registered
        // last.
        var pipelineBuilder = PipelineBuilder.Create()
            .AddOutboundStreamHandler(enqueueHandler)
            .AddOutboundStreamHandler(sentMessageLogHandler)
            .AddOutboundStreamHandler(messageTypeMappingHandler)
            .AddOutboundStreamHandler(protoMessageToBytesHandler);

        var upgradeToProtobufHandshakeHandler = _pipelineHandlerFactory.CreateUpgradeToProtobufHandshakeHandler(_upgradeToProtobufHandshakeGenerator, loggerFactory);

        // There is no ReceivedMessageLogHandler and no DispatchToMainThreadHandler here, so the
        // read-loop handler is registered directly before finalHandler.
        pipelineBuilder
            .AddInboundStreamHandler(enqueueHandler)
            .AddInboundStreamHandler(upgradeToProtobufHandshakeHandler)
            .AddInboundStreamHandler(protoDecoderHandler)
            .AddInboundStreamHandler(readLoopInboundOutboundHandler)
            .AddInboundStreamHandler(finalHandler);

        // Build first, then create the channel from the finished pipeline and set it back, because
        // each side needs the other.
        var pipeline = pipelineBuilder.Build(loggerFactory.GetLogger<Pipeline>());

        var networkChannel = _networkChannelFactory.Create(pipeline, loggerFactory);
        pipeline.SetNetworkChannel(networkChannel);

        return pipeline;
    }
}

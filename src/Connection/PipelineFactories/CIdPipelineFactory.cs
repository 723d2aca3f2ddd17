/*
 * Builds the full pipeline for a CId connection. It assembles outbound and inbound handler chains
 * around a caller-supplied final handler, then creates the network channel for the built pipeline
 * and attaches it. Outbound steps are queueing, sent-message logging, message-type mapping and
 * byte encoding. Inbound steps are queueing, the protobuf upgrade handshake, decoding,
 * received-message logging, the read loop and main-thread dispatch, ending at the final handler.
 * Each Create call constructs or requests its handlers anew, while the message mapper is built
 * once in the constructor and shared by every pipeline this factory returns.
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
using Core.Framework.Extension.Threading;

namespace Common.Connection.Connection.PipelineFactories;

[Export(InstanceKind.Create, typeof(ICIdPipelineFactory))]
public class CIdPipelineFactory : ICIdPipelineFactory
{
    private readonly IMainThreadDispatcher _mainThreadDispatcher;
    private readonly INetworkChannelFactory _networkChannelFactory;
    private readonly IConnectionPipelineHandlerFactory _pipelineHandlerFactory;
    private readonly IProtoMessageMapper _protoMessageMapper;
    private readonly IProtoObjectLogger _protoObjectLogger;
    private readonly IFactory<IProtoMessageMapper, ILogger, IProtoToProtoMessageHandler> _protoToProtoMessageHandlerFactory;
    private readonly IFactory<IReadLoopInboundHandler> _readLoopInboundOutboundHandlerFactory;
    private readonly ICIdUpgradeToProtobufHandshakeGenerator _upgradeToProtobufHandshakeGenerator;
    private readonly ITaskSchedulersProvider _taskSchedulersProvider;

    public CIdPipelineFactory(
        IFactory<IProtoMessageTypesProvider, IProtoMessageMapper> protoMessageMapperFactory,
        IMainThreadDispatcher mainThreadDispatcher,
        IProtoObjectLogger protoObjectLogger,
        ITaskSchedulersProvider taskSchedulersProvider,
        IFactory<IProtoMessageMapper, ILogger, IProtoToProtoMessageHandler> protoToProtoMessageHandlerFactory,
        INetworkChannelFactory networkChannelFactory,
        IConnectionPipelineHandlerFactory pipelineHandlerFactory,
        IProtoMessageTypesProvider hubProtoMessageTypesProvider,
        IFactory<IReadLoopInboundHandler> readLoopInboundOutboundHandlerFactory,
        ICIdUpgradeToProtobufHandshakeGenerator upgradeToProtobufHandshakeGenerator
        )
    {
        // The mapper is created once from the hub message types and reused by both the
        // sent-message log handler and the type-mapping handler of every pipeline this factory
        // builds.
        _protoMessageMapper = protoMessageMapperFactory.Create(hubProtoMessageTypesProvider);
        _mainThreadDispatcher = mainThreadDispatcher;
        _protoObjectLogger = protoObjectLogger;
        _taskSchedulersProvider = taskSchedulersProvider;
        _protoToProtoMessageHandlerFactory = protoToProtoMessageHandlerFactory;
        _networkChannelFactory = networkChannelFactory;
        _pipelineHandlerFactory = pipelineHandlerFactory;
        _readLoopInboundOutboundHandlerFactory = readLoopInboundOutboundHandlerFactory;
        _upgradeToProtobufHandshakeGenerator = upgradeToProtobufHandshakeGenerator;
    }

    /// <summary>
    /// Returns a pipeline whose network channel is already set. finalHandler is registered last in
    /// the inbound chain, and loggerFactory supplies the per-type loggers for each handler.
    /// </summary>
    public IPipeline Create(IInboundHandler finalHandler, LoggerFactory loggerFactory)
    {
        var sentMessageLogHandler = new SentMessageLogHandler(_protoMessageMapper, loggerFactory, _protoObjectLogger);
        var messageTypeMappingHandler = _protoToProtoMessageHandlerFactory.Create(_protoMessageMapper, loggerFactory.GetLogger<ProtoToProtoMessageHandler>());
        // One EnqueueHandler instance, built on the thread-pool scheduler, is registered in both
        // the outbound and the inbound chain below, so both directions go through the same object.
        var enqueueHandler = new EnqueueHandler(_taskSchedulersProvider.ThreadPool, loggerFactory.GetLogger<EnqueueHandler>());
        var protoDecoderHandler = _pipelineHandlerFactory.CreateBytesToProtoOrProtoMessageHandler(loggerFactory, false);

        var protoMessageToBytesHandler = _pipelineHandlerFactory.CreateProtoMessageToBytesHandler();

        var readLoopInboundOutboundHandler = _readLoopInboundOutboundHandlerFactory.Create();

        // Outbound handlers are registered in this sequence and end with the byte encoder, so
        // logging and type mapping are placed before encoding.
        var pipelineBuilder = PipelineBuilder.Create()
            .AddOutboundStreamHandler(enqueueHandler)
            .AddOutboundStreamHandler(sentMessageLogHandler)
            .AddOutboundStreamHandler(messageTypeMappingHandler)
            .AddOutboundStreamHandler(protoMessageToBytesHandler);

        var dispatchToMainThreadHandler = new DispatchToMainThreadHandler(_mainThreadDispatcher);

        var upgradeToProtobufHandshakeHandler = _pipelineHandlerFactory.CreateUpgradeToProtobufHandshakeHandler(_upgradeToProtobufHandshakeGenerator, loggerFactory);
        
        // The inbound order places the protobuf upgrade handshake before the decoder and
        // main-thread dispatch directly before finalHandler, so the final handler comes after the
        // dispatch step.
        pipelineBuilder
            .AddInboundStreamHandler(enqueueHandler)
            .AddInboundStreamHandler(upgradeToProtobufHandshakeHandler)
            .AddInboundStreamHandler(protoDecoderHandler)
            .AddInboundStreamHandler(new ReceivedMessageLogHandler(loggerFactory, _protoObjectLogger))
            .AddInboundStreamHandler(readLoopInboundOutboundHandler)
            .AddInboundStreamHandler(dispatchToMainThreadHandler)
            .AddInboundStreamHandler(finalHandler);

        // The channel factory needs the built pipeline and the pipeline needs the channel, so they
        // are wired in three steps: build, create the channel from the pipeline, then set the
        // channel back on it.
        var pipeline = pipelineBuilder.Build(loggerFactory.GetLogger<Pipeline>());

        var networkChannel = _networkChannelFactory.Create(pipeline, loggerFactory);
        pipeline.SetNetworkChannel(networkChannel);

        return pipeline;
    }
}

using System.CodeDom.Compiler;

using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Factories;
using Common.Connection.Connection.Network;
using Common.Connection.Connection.PipelineFactories;
using Common.Connection.Connection.PipelineManagement;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.Requests;
using Common.Connection.Connection.ServerRequests;
using Common.Connection.Connection.Services;
using Common.Connection.Handlers;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Handlers.InboundAndOutbound.ReadLoop;
using Common.Connection.Handlers.Outbound;
using Common.Connection.Handlers.Outbound.Handshake;
using Common.Connection.Http;
using Common.Connection.Implementation;
using Common.Connection.Implementation.Log;
using Common.Connection.Log;
using Common.Connection.Maintenance;
using Common.Connection.Serialization;
using Common.Connection.Translators;

using Core.Container.Build;
using Core.Container.Modules;

namespace Common.Connection
{
    [GeneratedCode("cDeployer", null)]
    public class GeneratedAssemblyModule : IAssemblyModule
    {
        /// <summary>
        /// One registration per [Export] class. Singleton, OnePerComposition and an export with no
        /// kind give one instance per container, and every other kind a new instance each time;
        /// Scoped too, as the container opens no scope.
        /// </summary>
        public void RegisterServices(IContainerBuilder builder)
        {
            builder.RegisterSingleInstance<ProtoObjectLogger, IProtoObjectLogger>().As(typeof(IProtoLogBuilderSettingsService));
            builder.RegisterSingleInstance<ProtoMessageTypesProvider, IProtoMessageTypesProvider>();
            builder.RegisterInstancePerDependency<ProtobufMessageMapper, IProtoMessageMapper>();
            builder.RegisterInstancePerDependency<ReadLoopInboundHandler, IReadLoopInboundHandler>();
            builder.RegisterInstancePerDependency<FinalInboundHandler, IFinalInboundHandler>();
            builder.RegisterSingleInstance<ConnectionBufferFactory, IConnectionBufferFactory>();
            builder.RegisterInstancePerDependency<AdvancedLatencyOutboundRequestHandler, IAdvancedLatencyOutboundRequestHandler>();
            builder.RegisterInstancePerDependency<ProtoToProtoMessageHandler, IProtoToProtoMessageHandler>();
            builder.RegisterSingleInstance<AdvancedLatencyInfoHttpRequestGenerator, IAdvancedLatencyInfoHttpRequestGenerator>();
            builder.RegisterInstancePerDependency<SentMessageLogHandler, ISentMessageLogHandler>().As(typeof(IOutboundHandler));
            builder.RegisterInstancePerDependency<AdvancedLatencyInboundRequestHandler, IAdvancedLatencyInboundRequestHandler>();
            builder.RegisterSingleInstance<CIdUpgradeToProtobufHandshakeGenerator, ICIdUpgradeToProtobufHandshakeGenerator>();
            builder.RegisterSingleInstance<ServerUpgradeToProtobufHandshakeGenerator, IServerUpgradeToProtobufHandshakeGenerator>()
                   .As(typeof(IUpgradeToProtobufHandshakeGenerator));
            builder.RegisterSingleInstance<UProxyHubV1UpgradeToProtobufHandshakeGenerator, IUProxyHubV1UpgradeToProtobufHandshakeGenerator>();
            builder.RegisterSingleInstance<ConnectionPipelineHandlerFactory, IConnectionPipelineHandlerFactory>();
            builder.RegisterSingleInstance<ServerRequestFactory, IServerRequestFactory>();
            builder.RegisterInstancePerDependency<DisconnectedSentRequest, DisconnectedSentRequest>();
            builder.RegisterInstancePerDependency<ProtoErrorCodeTranslator, IProtoErrorCodeTranslator>();
            builder.RegisterInstancePerDependency<PipelineManager, IPipelineManager>();
            builder.RegisterInstancePerDependency<CommandIdGenerator, ICommandIdGenerator>();
            builder.RegisterSingleInstance<BufferPoolService, IBufferPoolService>();
            builder.RegisterInstancePerDependency<CriticalRequestsTimeoutService, ICriticalRequestsTimeoutService>();
            builder.RegisterSingleInstance<CriticalRequestsDetector, ICriticalRequestsDetector>();
            builder.RegisterSingleInstance<SocketBytesReceivedEventSource, ISocketBytesReceivedEventSource>();
            builder.RegisterInstancePerDependency<HeartbeatService, IHeartbeatService>();
            builder.RegisterInstancePerDependency<CIdPipelineFactory, ICIdPipelineFactory>();
            builder.RegisterInstancePerDependency<CIdProxyLatencyMeasurePipelineFactory, ICIdProxyLatencyMeasurePipelineFactory>();
            builder.RegisterInstancePerDependency<ServerProxyAdvancedLatencyMeasurePipelineFactory, IServerProxyAdvancedLatencyMeasurePipelineFactory>();
            builder.RegisterSingleInstance<PingResponseFactory, IPingResponseFactory>();
            builder.RegisterSingleInstance<HttpResponseSplitter, IHttpResponseSplitter>();
            builder.RegisterSingleInstance<HttpTextSerializer, IHttpTextSerializer>();
            builder.RegisterSingleInstance<MaintenanceErrorCodeService, IMaintenanceErrorCodeService>();
            builder.RegisterSingleInstance<MaintenanceModeExitEventSource, IMaintenanceModeExitEventSource>();
            builder.RegisterSingleInstance<MaintenanceErrorResponseEventSource, IMaintenanceErrorResponseEventSource>();
            builder.RegisterSingleInstance<ServerErrorTranslator, IServerErrorTranslator>();
            builder.RegisterSingleInstance<ProtoTickBarTranslator, IProtoTickBarTranslator>();
            builder.RegisterSingleInstance<ProtoRangeBarTranslator, IProtoRangeBarTranslator>();
            builder.RegisterSingleInstance<ProtoMessageSerializer, IProtoMessageSerializer>();
            builder.RegisterSingleInstance<SocketFactory, ISocketFactory>();
            builder.RegisterSingleInstance<NetworkChannelFactory, INetworkChannelFactory>();
        }
    }
}

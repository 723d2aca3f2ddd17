/*
 * Creates the connection's pipeline handlers from dependencies injected once into the factory.
 * Each of its three create methods builds a new handler per call. The create methods that take a
 * LoggerFactory use it to get a logger typed to the handler being built.
 */
using Common.Connection.Connection.Network;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Handlers.Outbound;
using Common.Connection.Handlers.Outbound.Handshake;
using Common.Connection.Http;
using Common.Connection.Serialization;
using Common.Domain.Application.Configuration;

using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Handlers
{
    [Export(typeof(IConnectionPipelineHandlerFactory))]
    public sealed class ConnectionPipelineHandlerFactory : IConnectionPipelineHandlerFactory
    {
        private readonly IBuildConfiguration _buildConfiguration;
        private readonly IConnectionBufferFactory _connectionBufferFactory;
        private readonly IProtoMessageMapper _protoMessageMapper;
        private readonly IProtoMessageSerializer _protoMessageSerializer;
        private readonly IHttpTextSerializer _httpTextSerializer;

        /// <summary>
        /// The references are stored as given and passed to every handler this factory creates; no
        /// null checks are made.
        /// </summary>
        public ConnectionPipelineHandlerFactory(
            IConnectionBufferFactory connectionBufferFactory,
            IProtoMessageSerializer protoMessageSerializer, 
            IHttpTextSerializer httpTextSerializer,
            IBuildConfiguration buildConfiguration,
            IProtoMessageMapper protoMessageMapper)
        {
            _connectionBufferFactory = connectionBufferFactory;
            _protoMessageSerializer = protoMessageSerializer;
            _httpTextSerializer = httpTextSerializer;
            _buildConfiguration = buildConfiguration;
            _protoMessageMapper = protoMessageMapper;
        }

        /// <summary>
        /// shouldThrow is passed through unchanged. The logger comes from the caller's
        /// loggerFactory, typed to BytesToProtoOrProtoMessageHandler, not from a logger injected
        /// into the factory.
        /// </summary>
        public IBytesToProtoOrProtoMessageHandler CreateBytesToProtoOrProtoMessageHandler(LoggerFactory loggerFactory, bool shouldThrow)
        {
            return new BytesToProtoOrProtoMessageHandler(
                shouldThrow,
                _connectionBufferFactory,
                _protoMessageSerializer,
                _protoMessageMapper,
                _buildConfiguration,
                loggerFactory.GetLogger<BytesToProtoOrProtoMessageHandler>());
        }

        /// <summary>
        /// Only the shared serializer is passed, so this handler gets no logger or configuration.
        /// </summary>
        public IProtoMessageToBytesHandler CreateProtoMessageToBytesHandler()
        {
            return new ProtoMessageToBytesHandler(
                _protoMessageSerializer);
        }

        /// <summary>
        /// The handshake generator comes from the caller on each call, while the HTTP text
        /// serializer is the factory's shared instance.
        /// </summary>
        public IUpgradeToProtobufHandshakeHandler CreateUpgradeToProtobufHandshakeHandler(
            IUpgradeToProtobufHandshakeGenerator handshakeGenerator,
            LoggerFactory loggerFactory)
        {
            return new UpgradeToProtobufHandshakeHandler(
                handshakeGenerator,
                _httpTextSerializer,
                loggerFactory.GetLogger<UpgradeToProtobufHandshakeHandler>());
        }
    }
}

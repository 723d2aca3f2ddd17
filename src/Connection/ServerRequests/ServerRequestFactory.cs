/*
 * Singleton factory for server requests. CreateServerRequest ties a new ServerRequest to the given
 * command id and final inbound handler, sharing one injected error code translator.
 * CreateDisconnectedServerRequest returns a request that completes through the main-thread
 * dispatcher with ConnectionError; the dispatcher is kept only for that second kind.
 */
using Common.Connection.Handlers.Inbound;
using Common.Domain.Connection;
using Core.Container.Attributes;
using Core.Framework.Extension.Threading;
using InstanceKind = Core.Container.Attributes.InstanceKind;

namespace Common.Connection.Connection.ServerRequests
{
    [Export(InstanceKind.Singleton, typeof(IServerRequestFactory))]
    public class ServerRequestFactory : IServerRequestFactory
    {
        private readonly IMainThreadDispatcher _mainThreadDispatcher;
        private readonly IProtoErrorCodeTranslator _protoErrorCodeTranslator;

        public ServerRequestFactory(IMainThreadDispatcher mainThreadDispatcher,
            IProtoErrorCodeTranslator protoErrorCodeTranslator)
        {
            _mainThreadDispatcher = mainThreadDispatcher;
            _protoErrorCodeTranslator = protoErrorCodeTranslator;
        }

        public IServerRequest CreateServerRequest(string cmdId, IFinalInboundHandler finalHandler)
        {
            return new ServerRequest(cmdId, finalHandler, _protoErrorCodeTranslator);
        }

        public IServerRequest CreateDisconnectedServerRequest()
        {
            return new DisconnectedSentRequest(_mainThreadDispatcher);
        }
    }
}

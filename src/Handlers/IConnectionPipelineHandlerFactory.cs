/*
 * Declares one factory method per pipeline handler type: two inbound handlers, one built from a
 * LoggerFactory and a shouldThrow flag, the other from a handshake generator and a LoggerFactory,
 * plus one outbound handler that needs no arguments.
 */
using Common.Connection.Handlers.Inbound;
using Common.Connection.Handlers.Outbound;
using Common.Connection.Handlers.Outbound.Handshake;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Handlers
{
    public interface IConnectionPipelineHandlerFactory
    {
        IBytesToProtoOrProtoMessageHandler CreateBytesToProtoOrProtoMessageHandler(LoggerFactory loggerFactory, bool shouldThrow);

        IProtoMessageToBytesHandler CreateProtoMessageToBytesHandler();

        IUpgradeToProtobufHandshakeHandler CreateUpgradeToProtobufHandshakeHandler(
            IUpgradeToProtobufHandshakeGenerator handshakeGenerator,
            LoggerFactory loggerFactory);
    }
}

/*
 * Sends the upgrade-to-protobuf handshake as soon as a connection is reported. On a
 * ConnectedMessage it builds an https URL from the remote endpoint, uses it as the request target
 * of the handshake and serializes the text to bytes. It then sends those bytes outbound as a
 * SendBytesMessage. Every inbound message, including the ConnectedMessage, is then forwarded
 * unchanged, so this handler only adds output and never holds anything back.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.Services;
using Common.Connection.Extensions;
using Common.Connection.Http;

using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Handlers.Outbound.Handshake
{
  internal sealed class UpgradeToProtobufHandshakeHandler : IUpgradeToProtobufHandshakeHandler
  {
    public UpgradeToProtobufHandshakeHandler(IUpgradeToProtobufHandshakeGenerator upgradeToProtobufHandshakeGenerator,
                                             IHttpTextSerializer httpTextSerializer,
                                             ILogger logger)
    {
      _upgradeToProtobufHandshakeGenerator = upgradeToProtobufHandshakeGenerator;
      _httpTextSerializer = httpTextSerializer;
      _logger = logger;
    }

    public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
    {
      if(message is ConnectedMessage connectedMessage)
      {
        // The full URL, not just a path, becomes the request target of the GET line.
        var url = connectedMessage.RemoteEndPoint.GetHttpsConnectionUrl();
        _logger.Info("Generating handshake for url: " + url);
        var handshake = _upgradeToProtobufHandshakeGenerator.GenerateHandshake(url);
        var bytes = _httpTextSerializer.Serialize(handshake);
        _logger.Info("Sending upgrade to protobuf handshake:\n" + handshake);
        // Sent outbound before the ConnectedMessage is forwarded inbound, so the handshake is
        // already queued when later handlers react to the connection.
        context.SendOutboundStream(new SendBytesMessage(new PlainBuffer(bytes)));
      }
      context.SendInboundStream(message);
    }

    private readonly IHttpTextSerializer _httpTextSerializer;
    private readonly ILogger _logger;
    private readonly IUpgradeToProtobufHandshakeGenerator _upgradeToProtobufHandshakeGenerator;
  }
}

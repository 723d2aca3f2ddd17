/*
 * An inbound handler type with no members beyond IInboundHandler's.
 */
using Common.Connection.Connection.Pipelines;

namespace Common.Connection.Handlers.Outbound.Handshake
{
  public interface IUpgradeToProtobufHandshakeHandler : IInboundHandler
  {
  }
}

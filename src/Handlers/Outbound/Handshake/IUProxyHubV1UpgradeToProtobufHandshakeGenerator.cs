/*
 * Extends IUpgradeToProtobufHandshakeGenerator without members, so it differs only by type.
 */
namespace Common.Connection.Handlers.Outbound.Handshake
{
  public interface IUProxyHubV1UpgradeToProtobufHandshakeGenerator : IUpgradeToProtobufHandshakeGenerator
  {
  }
}

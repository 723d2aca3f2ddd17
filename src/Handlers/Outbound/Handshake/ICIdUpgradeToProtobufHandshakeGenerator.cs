/*
 * Adds no members to IUpgradeToProtobufHandshakeGenerator; it only gives one generator its own
 * type.
 */
namespace Common.Connection.Handlers.Outbound.Handshake
{
  public interface ICIdUpgradeToProtobufHandshakeGenerator : IUpgradeToProtobufHandshakeGenerator
  {
  }
}

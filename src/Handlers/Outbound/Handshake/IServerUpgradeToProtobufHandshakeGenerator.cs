/*
 * A generator type that declares nothing beyond IUpgradeToProtobufHandshakeGenerator.
 */
namespace Common.Connection.Handlers.Outbound.Handshake
{
  public interface IServerUpgradeToProtobufHandshakeGenerator : IUpgradeToProtobufHandshakeGenerator
  {
  }
}

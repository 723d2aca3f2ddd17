/*
 * Its one member maps a uri string to the handshake as a string.
 */
namespace Common.Connection.Handlers.Outbound.Handshake
{
  public interface IUpgradeToProtobufHandshakeGenerator
  {
    string GenerateHandshake(string uri);
  }
}

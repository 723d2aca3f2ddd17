/*
 * Handshake generator whose Proxy-Protocol value is "cserver-proxy-v1". Of the shown generators,
 * it alone is also exported as the general IUpgradeToProtobufHandshakeGenerator, the type
 * UpgradeToProtobufHandshakeHandler takes.
 */
using Core.Container.Attributes;

namespace Common.Connection.Handlers.Outbound.Handshake
{
  [Export(InstanceKind.OnePerComposition, typeof(IServerUpgradeToProtobufHandshakeGenerator),
          typeof(IUpgradeToProtobufHandshakeGenerator))]
  public sealed class ServerUpgradeToProtobufHandshakeGenerator : UpgradeToProtobufHandshakeGenerator,
                                                                  IServerUpgradeToProtobufHandshakeGenerator
  {
    public ServerUpgradeToProtobufHandshakeGenerator() : base("cserver-proxy-v1") { }
  }
}

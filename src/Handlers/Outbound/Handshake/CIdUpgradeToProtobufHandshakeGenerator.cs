/*
 * Handshake generator whose Proxy-Protocol header value is fixed to "uproxy-v1". It is exported
 * once per composition, under its own interface only.
 */
using Core.Container.Attributes;

namespace Common.Connection.Handlers.Outbound.Handshake
{
  [Export(InstanceKind.OnePerComposition, typeof(ICIdUpgradeToProtobufHandshakeGenerator))]
  public sealed class CIdUpgradeToProtobufHandshakeGenerator : UpgradeToProtobufHandshakeGenerator,
                                                               ICIdUpgradeToProtobufHandshakeGenerator
  {
    public CIdUpgradeToProtobufHandshakeGenerator() : base("uproxy-v1") { }
  }
}

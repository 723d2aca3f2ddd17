/*
 * Handshake generator whose Proxy-Protocol value is "uproxy-hub-v1". It is exported once per
 * composition, under its own interface only, and not as the general generator type.
 */
using Core.Container.Attributes;

namespace Common.Connection.Handlers.Outbound.Handshake
{
  [Export(InstanceKind.OnePerComposition, typeof(IUProxyHubV1UpgradeToProtobufHandshakeGenerator))]
  public sealed class UProxyHubV1UpgradeToProtobufHandshakeGenerator : UpgradeToProtobufHandshakeGenerator,
                                                                       IUProxyHubV1UpgradeToProtobufHandshakeGenerator
  {
    public UProxyHubV1UpgradeToProtobufHandshakeGenerator() : base("uproxy-hub-v1") { }
  }
}

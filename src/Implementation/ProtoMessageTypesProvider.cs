using Core.Container.Attributes;

namespace Common.Connection.Implementation
{
    /// <summary>
    /// Knows the payload types of every message module.
    /// </summary>
    [Export(typeof(IProtoMessageTypesProvider))]
    public class ProtoMessageTypesProvider : ProtoMessageTypesProviderBase
    {
    }
}

/*
 * A single method that hands out the ProtobufTypesMapping.
 */
namespace Common.Connection
{
    public interface IProtoMessageTypesProvider
    {
        ProtobufTypesMapping GetMapping();
    }
}

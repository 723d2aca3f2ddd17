/*
 * An empty interface: it declares no members at all.
 */
namespace Common.Connection.Log
{
    public interface IProtoLogBuilderSettingsService
    {
    }
}

/*
 * Gives the next command id as text; CommandIdGenerator counts upward.
 */
namespace Common.Connection.Connection.PipelineManagement;

public interface ICommandIdGenerator
{
    string GetNext();
}

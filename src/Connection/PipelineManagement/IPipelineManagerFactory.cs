/*
 * Creates a manager for the pipeline kind named by TPipelineFactory, under a connection name.
 */
namespace Common.Connection.Connection.PipelineManagement;

public interface IPipelineManagerFactory<TPipelineFactory, out TPipelineManager>
{
    TPipelineManager Create(string connectionName);
}

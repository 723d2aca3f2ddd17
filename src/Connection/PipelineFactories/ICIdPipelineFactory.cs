/*
 * Marker pipeline kind; the example's "main" connection is built from it.
 */
namespace Common.Connection.Connection.PipelineFactories;

public interface ICIdPipelineFactory : IPipelineFactory
{
}

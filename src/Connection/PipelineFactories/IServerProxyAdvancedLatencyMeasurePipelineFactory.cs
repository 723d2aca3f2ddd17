/*
 * Marker pipeline kind that the example builds without a manager, to fetch an advanced latency
 * body.
 */
namespace Common.Connection.Connection.PipelineFactories;

public interface IServerProxyAdvancedLatencyMeasurePipelineFactory : IPipelineFactory
{
}

/*
 * Marker pipeline kind; the example's "latency" connection, which sends proxy pings, uses it.
 */
namespace Common.Connection.Connection.PipelineFactories;

public interface ICIdProxyLatencyMeasurePipelineFactory : IPipelineFactory
{
}

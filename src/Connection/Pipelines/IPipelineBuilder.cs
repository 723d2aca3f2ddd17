/*
 * Fluent builder that adds handlers to the outbound and inbound chains, then builds the pipeline
 * with a logger.
 */
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Connection.Pipelines
{
    public interface IPipelineBuilder
    {
        IPipelineBuilder AddOutboundStreamHandler(IOutboundHandler handler);

        IPipelineBuilder AddInboundStreamHandler(IInboundHandler handler);

        IPipeline Build(ILogger logger);
    }
}

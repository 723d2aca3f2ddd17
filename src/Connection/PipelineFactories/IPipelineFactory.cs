/*
 * Builds a pipeline that ends in the given final inbound handler and logs through the given
 * LoggerFactory.
 */
using Common.Connection.Connection.Pipelines;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Connection.PipelineFactories;

public interface IPipelineFactory
{
    IPipeline Create(IInboundHandler finalHandler, LoggerFactory loggerFactory);
}

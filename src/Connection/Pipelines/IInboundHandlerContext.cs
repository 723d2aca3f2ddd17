/*
 * Context given to inbound handlers; it adds nothing to its base.
 */
namespace Common.Connection.Connection.Pipelines
{
    public interface IInboundHandlerContext : IPipelineHandlerContext
    {
    }
}

/*
 * Context given to outbound handlers; OutboundHandlerContext implements it as one chain link.
 */
namespace Common.Connection.Connection.Pipelines
{
    public interface IOutboundHandlerContext : IPipelineHandlerContext
    {
    }
}

/*
 * One step of the outbound chain, which receives its context for passing messages on.
 */
namespace Common.Connection.Connection.Pipelines
{
    public interface IOutboundHandler
    {
        void HandleOutboundStream(IOutboundHandlerContext context, Channel.IOutboundPipelineMessage message);
    }
}

/*
 * End of the outbound chain; NetworkChannel implements it for one connection.
 */
namespace Common.Connection.Connection.Channel
{
    public interface INetworkChannel
    {
        void HandleOutboundStream(IOutboundPipelineMessage message);
    }
}

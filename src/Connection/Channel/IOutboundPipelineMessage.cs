namespace Common.Connection.Connection.Channel
{
    /// <summary>
    /// A message that travels the outbound chain, from the pipeline's head to the network channel.
    /// </summary>
    public interface IOutboundPipelineMessage
    {
    }
}

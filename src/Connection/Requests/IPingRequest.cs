namespace Common.Connection.Connection.Requests
{
    /// <summary>
    /// A request that PingHandler sends as a proxy ping and times.
    /// </summary>
    public interface IPingRequest
    {
    }
}

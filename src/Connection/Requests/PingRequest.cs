/*
 * The plain IPingRequest, which carries no data.
 */
namespace Common.Connection.Connection.Requests
{
    public class PingRequest : IPingRequest
    {
    }
}

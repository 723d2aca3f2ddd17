/*
 * Splits one response string into a header and body tuple.
 */
namespace Common.Connection.Http
{
    public interface IHttpResponseSplitter
    {
        (string header, string body) Split(string htmlResponse);
    }
}

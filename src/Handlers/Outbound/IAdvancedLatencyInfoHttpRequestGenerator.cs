/*
 * Two string builders: one from host and port, one from scheme, host and port.
 */
namespace Common.Connection.Handlers.Outbound
{
  public interface IAdvancedLatencyInfoHttpRequestGenerator
  {
    string GenerateHttpRequest(string host, int port);

    string GenerateUrl(string scheme, string host, int port);
  }
}

/*
 * Builds the plain HTTP/1.1 GET for the "connections" path and the matching URL. A host containing
 * a colon is treated as an IPv6 literal and put in brackets, so that the port separator stays
 * clear.
 */
using System.Text;

using Core.Container.Attributes;

namespace Common.Connection.Handlers.Outbound
{
  [Export(InstanceKind.OnePerComposition, typeof(IAdvancedLatencyInfoHttpRequestGenerator))]
  public class AdvancedLatencyInfoHttpRequestGenerator : IAdvancedLatencyInfoHttpRequestGenerator
  {
    private const string RelativeUrl = "connections";

    public string GenerateHttpRequest(string host, int port)
    {
      // Example: host "::1" with port 443 becomes "[::1]", so the Host header reads "[::1]:443".
      if(host.Contains(":"))
        host = "[" + host + "]";
      var stringBuilder = new StringBuilder();
      stringBuilder.Append("GET /" + RelativeUrl + " HTTP/1.1\r\n");
      stringBuilder.Append("Accept: application/json\r\n");
      // Asks the server to close the connection after the response.
      stringBuilder.Append("Connection: close\r\n");
      stringBuilder.AppendFormat("Host: {0}:{1}\r\n", host, port);
      // The empty line ends the header block; there is no body.
      stringBuilder.Append("\r\n");

      return stringBuilder.ToString();
    }

    public string GenerateUrl(string scheme, string host, int port)
    {
      if(host.Contains(":"))
        host = "[" + host + "]";
      return string.Format("{0}://{1}:{2}/{3}", scheme, host, port, RelativeUrl);
    }
  }
}

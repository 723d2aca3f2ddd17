/*
 * Builds the HTTP/1.1 GET that asks to upgrade the connection to protobuf, naming the protocol
 * that each subclass fixes. For uri "/x" and "uproxy-v1" it yields "GET /x HTTP/1.1", "Upgrade:
 * protobuf" and "Proxy-Protocol: uproxy-v1", each ending in CRLF, then an empty line.
 */
using System.Text;

namespace Common.Connection.Handlers.Outbound.Handshake
{
  public abstract class UpgradeToProtobufHandshakeGenerator : IUpgradeToProtobufHandshakeGenerator
  {
    protected UpgradeToProtobufHandshakeGenerator(string proxyProtocol) { _proxyProtocol = proxyProtocol; }

    public string GenerateHandshake(string uri)
    {
      var stringBuilder = new StringBuilder();
      stringBuilder.Append("GET " + uri + " HTTP/1.1\r\n");
      stringBuilder.Append("Upgrade: protobuf\r\n");
      stringBuilder.Append("Proxy-Protocol: " + _proxyProtocol + "\r\n");
      // The empty line ends the headers; the request has no body.
      stringBuilder.Append("\r\n");

      return stringBuilder.ToString();
    }

    private readonly string _proxyProtocol;
  }
}

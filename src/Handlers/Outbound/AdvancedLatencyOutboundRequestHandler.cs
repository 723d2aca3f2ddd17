/*
 * Replaces an outbound latency request with the raw bytes of an HTTP GET, and passes every other
 * message on unchanged. The host and port of the request message feed the generator twice. One
 * call builds an https URL that is used only for the log. The other builds the request text, which
 * is serialized to bytes, wrapped in a plain buffer and sent on as a SendBytesMessage. The
 * original request message itself is not forwarded.
 */
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.Services;
using Common.Connection.Http;

using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Handlers.Outbound
{
  [Export(InstanceKind.TransientSingleton, typeof(IAdvancedLatencyOutboundRequestHandler))]
  public sealed class AdvancedLatencyOutboundRequestHandler : IAdvancedLatencyOutboundRequestHandler
  {
    public AdvancedLatencyOutboundRequestHandler(IHttpTextSerializer httpTextSerializer, IAdvancedLatencyInfoHttpRequestGenerator advancedLatencyInfoHttpRequestGenerator, ILogger logger)
    {
      _httpTextSerializer = httpTextSerializer;
      _advancedLatencyInfoHttpRequestGenerator = advancedLatencyInfoHttpRequestGenerator;
      _logger = logger;
    }

    public void HandleOutboundStream(IOutboundHandlerContext context, IOutboundPipelineMessage message)
    {
      if(message is AdvancedLatencyRequestMessage requestMessage)
      {
        // This URL is only logged; the bytes sent come from GenerateHttpRequest below.
        var url = _advancedLatencyInfoHttpRequestGenerator.GenerateUrl("https", requestMessage.Host, requestMessage.Port);
        _logger.Info("Generating advanced latency request for url: " + url);
        var request = _advancedLatencyInfoHttpRequestGenerator.GenerateHttpRequest(requestMessage.Host, requestMessage.Port);
        var bytes = _httpTextSerializer.Serialize(request);
        _logger.Debug("Sending advanced latency request:\n" + request);
        // Only the byte message goes further, so handlers below never see the
        // AdvancedLatencyRequestMessage.
        context.SendOutboundStream(new SendBytesMessage(new PlainBuffer(bytes)));
      }
      else
      {
        context.SendOutboundStream(message);
      }
    }

    private readonly IAdvancedLatencyInfoHttpRequestGenerator _advancedLatencyInfoHttpRequestGenerator;
    private readonly IHttpTextSerializer _httpTextSerializer;
    private readonly ILogger _logger;
  }
}

/*
 * Builds connection buffers that split incoming bytes using the new frame protocol recognizer.
 * There is one factory per composition, every buffer it makes shares the injected memory stream
 * service, and each call gets its own recognizer.
 */
using Common.Connection.Connection.Network;
using Common.Connection.Implementation.Connection;

using Core.Container.Attributes;
using Core.Framework.Extension.FileManagement;

namespace Common.Connection.Handlers.Inbound
{
  [Export(InstanceKind.OnePerComposition, typeof(IConnectionBufferFactory))]
  public class ConnectionBufferFactory : IConnectionBufferFactory
  {
    public ConnectionBufferFactory(IMemoryStreamService memoryStreamService)
    {
      _memoryStreamService = memoryStreamService;
    }

    public IConnectionBuffer CreateConnectionBufferForNewFrameProtocol()
    {
      // A new buffer on every call, so each handler that asks keeps its own partial-frame state.
      return new ConnectionBuffer(new ProtobufMessageNewFrameProtocolRecognizer(),
                                  _memoryStreamService);
    }

    private readonly IMemoryStreamService _memoryStreamService;
  }
}

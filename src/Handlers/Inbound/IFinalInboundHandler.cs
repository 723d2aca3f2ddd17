using Common.Connection.Connection.Pipelines;

namespace Common.Connection.Handlers.Inbound
{
  /// <summary>
  /// The end of the inbound chain. Subscribers pick the messages of one type through On&lt;T&gt;().
  /// </summary>
  public interface IFinalInboundHandler : IInboundHandler, INotifyMessageReceived
  {
    IMessageSubscription<T> On<T>();
  }
}

/*
 * Received carries a T; covariance lets a derived-type subscription pass as a base-type one.
 */
using System;

namespace Common.Connection.Handlers.Inbound
{
  public interface IMessageSubscription<out T>
  {
    event Action<T> Received;
  }
}

/*
 * Raises BytesReceived on the main thread; NetworkChannel calls it for each read that returns
 * data.
 */
using System;

namespace Common.Connection.Connection.Services
{
    public interface ISocketBytesReceivedEventSource
    {
        event Action BytesReceived;

        void RaiseInMainThread();
    }
}

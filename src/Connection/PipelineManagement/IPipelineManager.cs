/*
 * Owns one named connection's pipeline. Connect and Disconnect drive the connection, and
 * SendRequest returns an IServerRequest that completes with the reply. Events report the
 * connection, authentication, pipeline failures, replies and disconnection. The example attaches
 * handlers and calls it on the main thread.
 */
using System;
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Domain.Connection;

namespace Common.Connection.Connection.PipelineManagement;

public interface IPipelineManager
{
    event Action Authenticated;
    event Action<PipelineFailureMessage> PipelineFailureMessageReceived;
    event Action<ReceivedResponseOrEventPipelineMessage> PipelineMessageReceived;
    event Action<ConnectionEndPoint> Connected;
    event Action<DisconnectReason> Disconnected;

    ConnectionState State { get; }

    void Connect(ConnectToEndPointMessage connectToEndPointMessage);

    void Disconnect(DisconnectReason disconnectReason);

    void SendMessage(IOutboundPipelineMessage message);

    IServerRequest SendRequest(object request);
}

/*
 * Owns one connection's pipeline lifecycle and turns messages from the pipeline's final inbound
 * handler into events and a ConnectionState. Connect creates a final handler, subscribes to it,
 * builds the pipeline and sends the connect message. Disconnect unsubscribes, sends a disconnect
 * message and drops both references so that Connect can run again. State moves to Connecting on a
 * connected message, to Connected on authentication, and to Disconnected on a drop or an explicit
 * Disconnect.
 */
using System;
using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.PipelineFactories;
using Common.Connection.Connection.Pipelines;
using Common.Connection.Connection.ServerRequests;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Maintenance;
using Common.Domain.Connection;
using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.Server.Common;
using Core.Container;
using Core.Container.Attributes;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Extensions;
using Core.Framework.Extension.Threading.Asserts;

namespace Common.Connection.Connection.PipelineManagement;

[Export(InstanceKind.InstancePerConnection, typeof(IPipelineManager))]
public class PipelineManager : IPipelineManager
{
    private readonly ICommandIdGenerator _cmdIdGenerator;
    private readonly IFactory<IFinalInboundHandler> _finalInboundStreamHandlerFactory;
    private readonly LoggerFactory _loggerFactory;
    private readonly IMaintenanceErrorResponseEventSource _maintenanceErrorResponseEventSource;
    private readonly IPipelineFactory _pipelineFactory;
    private readonly IServerRequestFactory _serverRequestFactory;

    /// <summary>
    /// These two are set together in Connect and cleared together in Disconnect. SendRequest relies
    /// on that when it uses _finalHandler!.
    /// </summary>
    private IFinalInboundHandler? _finalHandler;
    private IPipeline? _pipeline;

    public PipelineManager(
        LoggerFactory loggerFactory,
        IPipelineFactory pipelineFactory,
        IFactory<IFinalInboundHandler> finalInboundStreamHandlerFactory,
        ICommandIdGenerator cmdIdGenerator,
        IServerRequestFactory serverRequestFactory,
        IMaintenanceModeExitEventSource maintenanceModeExitEventSource,
        IMaintenanceErrorResponseEventSource maintenanceErrorResponseEventSource)
    {
        _loggerFactory = loggerFactory;
        _pipelineFactory = pipelineFactory;
        _finalInboundStreamHandlerFactory = finalInboundStreamHandlerFactory;
        _cmdIdGenerator = cmdIdGenerator;
        _serverRequestFactory = serverRequestFactory;
        _maintenanceErrorResponseEventSource = maintenanceErrorResponseEventSource;
    }

    public event Action? Authenticated;
    public event Action<PipelineFailureMessage>? PipelineFailureMessageReceived;
    public event Action<ReceivedResponseOrEventPipelineMessage>? PipelineMessageReceived;
    public event Action<ConnectionEndPoint>? Connected;
    public event Action<DisconnectReason>? Disconnected;

    public ConnectionState State { get; private set; }

    public void Connect(ConnectToEndPointMessage connectToEndPointMessage)
    {
        // A second Connect without a Disconnect in between throws. Disconnect clears _pipeline, so
        // a later Connect succeeds.
        if (_pipeline != null) throw new InvalidOperationException("Already initialized");

        _finalHandler = _finalInboundStreamHandlerFactory.Create();
        // Subscribing before the pipeline is built and the connect message is sent means messages
        // produced by the connection attempt already have subscribers.
        SubscribeToMessages(_finalHandler);

        _loggerFactory.IncrementVersion();
        _pipeline = _pipelineFactory.Create(_finalHandler, _loggerFactory);
        SendMessage(connectToEndPointMessage);
    }

    public void Disconnect(DisconnectReason disconnectReason)
    {
        // This also runs without a prior Connect. The null checks skip the pipeline work, but the
        // state change, the log line and the Disconnected event still happen.
        State = ConnectionState.Disconnected;

        // Handlers are removed before the DisconnectMessage is sent, so a DisconnectedMessage
        // arriving afterwards no longer reaches OnDisconnectedMessage, and this path reports
        // disconnectReason rather than UnplannedDrop.
        if (_finalHandler != null) UnsubscribeFromMessages(_finalHandler);

        _pipeline?.SendOutboundStream(new DisconnectMessage());

        _finalHandler = null;
        _pipeline = null;
        _loggerFactory.GetRootLogger().Info("Pipeline Disposed. Reason: " + disconnectReason);

        Disconnected.Raise(disconnectReason);
    }

    public void SendMessage(IOutboundPipelineMessage message)
    {
        // The message is dropped without error when no pipeline exists, either before Connect or
        // after Disconnect.
        _pipeline?.SendOutboundStream(message);
    }

    public IServerRequest SendRequest(object request)
    {
        if (_pipeline == null)
            return _serverRequestFactory.CreateDisconnectedServerRequest();

        // Ping requests carry a null command id and consume none. Every other request takes the
        // next id, and the returned server request is created with that id and the final handler.
        var commandId = request is ProtoProxyPingReq ? null : _cmdIdGenerator.GetNext();
        SendMessage(new SendRequestMessage(request, commandId));

        return _serverRequestFactory.CreateServerRequest(commandId, _finalHandler!);
    }

    protected virtual void SubscribeToMessages(IFinalInboundHandler finalHandler)
    {
        finalHandler.On<AuthenticatedMessage>().Received += OnAuthenticatedMessage;
        finalHandler.On<PipelineFailureMessage>().Received += OnPipelineFailureMessage;
        finalHandler.On<ReceivedResponseOrEventPipelineMessage>().Received += OnPipelineMessageReceived;
        finalHandler.On<ConnectedMessage>().Received += OnConnectedMessage;
        finalHandler.On<DisconnectedMessage>().Received += OnDisconnectedMessage;
    }

    protected virtual void UnsubscribeFromMessages(IFinalInboundHandler finalHandler)
    {
        finalHandler.On<AuthenticatedMessage>().Received -= OnAuthenticatedMessage;
        finalHandler.On<PipelineFailureMessage>().Received -= OnPipelineFailureMessage;
        finalHandler.On<ReceivedResponseOrEventPipelineMessage>().Received -= OnPipelineMessageReceived;
        finalHandler.On<ConnectedMessage>().Received -= OnConnectedMessage;
        finalHandler.On<DisconnectedMessage>().Received -= OnDisconnectedMessage;
    }

    private void OnAuthenticatedMessage(AuthenticatedMessage authenticatedMessage)
    {
        State = ConnectionState.Connected;
        Authenticated.Raise();
    }

    private void OnPipelineFailureMessage(PipelineFailureMessage pipelineFailureMessage)
    {
        PipelineFailureMessageReceived.Raise(pipelineFailureMessage);
    }

    private void OnPipelineMessageReceived(ReceivedResponseOrEventPipelineMessage responseOrEventMessage)
    {
        // Asserts that this runs on the main thread before any PipelineMessageReceived subscriber
        // is invoked.
        ThreadAssert.IsMain();

        PipelineMessageReceived.Raise(responseOrEventMessage);

        TryRaiseErrorResponseEvent(responseOrEventMessage);
    }
    
    private void TryRaiseErrorResponseEvent(ReceivedResponseOrEventPipelineMessage responseOrEventMessage)
    {
        if (responseOrEventMessage.ResponseOrEvent is IErrorResponse errorResponse)
        {
            // Only error responses reach the maintenance event source, which receives their
            // ErrorCode and decides whether an event fires.
            _maintenanceErrorResponseEventSource.RaiseMaintenanceErrorResponseReceivedIfNeeded(errorResponse.ErrorCode);
        }
    }

    private void OnConnectedMessage(ConnectedMessage connectedMessage)
    {
        State = ConnectionState.Connecting;
        Connected.Raise(connectedMessage.RemoteEndPoint);
    }

    private void OnDisconnectedMessage(DisconnectedMessage disconnectedMessage)
    {
        State = ConnectionState.Disconnected;
        // A drop reported by the pipeline always surfaces as UnplannedDrop. Unlike Disconnect,
        // this leaves _pipeline and _finalHandler set, so Connect would still throw until
        // Disconnect is called.
        Disconnected.Raise(DisconnectReason.UnplannedDrop);
    }
}

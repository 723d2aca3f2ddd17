// The library's example: builds a container from the host module and the library's modules, then
// runs each kind of connection against a server at the host, IP address and port it is given.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Common.Connection;
using Common.Connection.Connection;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.PipelineFactories;
using Common.Connection.Connection.PipelineManagement;
using Common.Connection.Connection.Services;
using Common.Connection.Extensions;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Handlers.Outbound;
using Common.Connection.Promises;
using Common.Connection.Translators;
using Common.Domain.Connection;
using Common.Domain.Connection.Promises;
using Core.Connection.Protobuf.CId.Messages;
using Core.Connection.Protobuf.Common;
using Core.Connection.Protobuf.Server.Common;
using Core.Container;
using Core.Framework.Extension;
using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Cancellation;
using Core.Framework.Extension.Threading;

// Exactly three arguments are accepted, and the third must parse to a port from 1 to 65535. For
// example, "0" and "70000" fail the range check and "abc" fails parsing, so all three print the
// usage.
if (args.Length != 3 || !int.TryParse(args[2], out var port) || port is < 1 or > 65535)
{
    Console.Error.WriteLine("usage: Example <host> <ip-address> <port>");
    // Exit code 2 marks wrong usage. A run that fails in the catch below returns 1, and a
    // successful run returns 0.
    return 2;
}

var endPoint = new ConnectionEndPoint(args[0], args[1], port);
// This limit applies to every wait below: authentication, each reply and the latency body. When it
// runs out, WaitAsync throws a TimeoutException that ends in the catch.
var waitLimit = TimeSpan.FromSeconds(30);
// The container is disposed when the top-level program returns, so this happens after both
// connections have been told to disconnect.
using var container = ModuleContainer.Build(new HostModule(), new AssemblyModule(), new AssemblyModuleForRootContainer(), new GeneratedAssemblyModule());
var mainThread = container.Resolve<IMainThreadDispatcher>();

// Managers, requests and promises are used on the main thread, where replies arrive.
Task<T> OnMain<T>(Func<T> func)
{
    // RunContinuationsAsynchronously keeps the awaiting code from resuming inline, inside the call
    // that the dispatcher runs on the main thread.
    var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
    // func runs on the main thread, and its return value completes the task that the caller awaits
    // from any thread.
    mainThread.ExecuteAsync(() => result.SetResult(func()), DispatcherPriority.Normal, PublicCancellationToken.None);
    return result.Task;
}

// Completes with the arguments of the request's Complete event, or faults with a TimeoutException
// after waitLimit.
Task<OperationResultArgs> Completion(IServerRequest request)
{
    var completion = new TaskCompletionSource<OperationResultArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
    request.Complete += completion.SetResult;
    return completion.Task.WaitAsync(waitLimit);
}

// Formats a reply for the console. A server time is shown as round-trip ISO 8601 text from Unix
// milliseconds, so a ServerTimestamp of 0 gives "1970-01-01T00:00:00.0000000+00:00". An error
// response is shown by its code, and anything else by its type name.
string Describe(object response) => response switch
{
    ProtoServerTimeRes serverTime => "server time " + DateTimeOffset.FromUnixTimeMilliseconds(serverTime.ServerTimestamp).ToString("O"),
    IErrorResponse error => "error code " + error.ErrorCode,
    _ => response.GetType().Name
};

// Creates a manager for the pipeline kind TPipelineFactory and attaches its handlers before
// Connect, so no early event is missed. It then waits until Authenticated fires.
async Task<IPipelineManager> ConnectAsync<TPipelineFactory>(string name)
{
    var manager = container.Resolve<IPipelineManagerFactory<TPipelineFactory, IPipelineManager>>().Create(name);
    var authenticated = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    await OnMain(() =>
    {
        manager.Connected += remote => Console.WriteLine($"{name}: connected to {remote.Host}/{remote.IPAddressToConnect}:{remote.Port}, state {manager.State}");
        manager.Authenticated += () =>
        {
            Console.WriteLine($"{name}: authenticated, state {manager.State}");
            // TrySetResult does nothing if a pipeline failure already faulted the task.
            authenticated.TrySetResult();
        };
        // A failure before authentication faults the wait. Its own exception then reaches the
        // catch, instead of a timeout.
        manager.PipelineFailureMessageReceived += failure => authenticated.TrySetException(failure.Exception);
        manager.Disconnected += reason => Console.WriteLine($"{name}: disconnected, reason {reason}");
        manager.Connect(new ConnectToEndPointMessage(endPoint));
        return 0;
    });
    await authenticated.Task.WaitAsync(waitLimit);
    return manager;
}

try
{
    // The "main" connection serves the server-time requests, the critical request and the
    // heartbeat.
    var manager = await ConnectAsync<ICIdPipelineFactory>("main");

    // The outer await waits for the request to be sent on the main thread, and the inner await
    // waits for its reply.
    var time = await await OnMain(() => Completion(manager.SendRequest(new ProtoServerTimeReq())));
    Console.WriteLine($"SendRequest(ProtoServerTimeReq): {time.OperationResult}, {Describe(time.Response)}");

    var promised = new TaskCompletionSource<PromiseResultWithResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
    await OnMain(() =>
    {
        // A second server-time request, wrapped in a promise that receives the error translator
        // and a CIdConnectionError factory. Its Completed event feeds promised, which is awaited
        // off the main thread.
        var promise = new SendRequestPromise(manager.SendRequest(new ProtoServerTimeReq()), container.Resolve<IServerErrorTranslator>(),
            () => new CIdConnectionError(true));
        promise.Completed += promised.SetResult;
        return promise;
    });
    var promiseResult = await promised.Task.WaitAsync(waitLimit);
    Console.WriteLine($"SendRequestPromise(ProtoServerTimeReq): succeed {promiseResult.Succeed}, {Describe(promiseResult.Response)}");

    var watchdog = container.Resolve<IFactory<IPipelineManager, ICriticalRequestsTimeoutService>>().Create(manager);
    var detector = container.Resolve<ICriticalRequestsDetector>();
    var critical = await await OnMain(() =>
    {
        var request = new ProtoCIDGetGuiSettingsReq();
        var sent = manager.SendRequest(request);
        // Only requests that the detector marks critical are handed to the watchdog, right after
        // being sent.
        if (detector.IsCriticalRequest(request))
            watchdog.OnRequestSent(sent);
        return Completion(sent);
    });
    Console.WriteLine($"Critical request ProtoCIDGetGuiSettingsReq (watched): {critical.OperationResult}, {Describe(critical.Response)}");

    var heartbeat = container.Resolve<IFactory<IPipelineManager, IHeartbeatService>>().Create(manager);
    await OnMain(() =>
    {
        // Start and Stop run in a single main-thread call, so IsStarted is printed flipping on and
        // then off. After that, the main connection is closed by user request.
        heartbeat.Start();
        Console.WriteLine($"Heartbeat started: {heartbeat.IsStarted}");
        heartbeat.Stop();
        Console.WriteLine($"Heartbeat stopped: {!heartbeat.IsStarted}");
        manager.Disconnect(DisconnectReason.UserRequest);
        return 0;
    });

    var latency = await ConnectAsync<ICIdProxyLatencyMeasurePipelineFactory>("latency");
    // The stopwatch starts before the ping is sent, so the printed time covers sending, the reply
    // and the completion of the awaited task.
    var roundTrip = Stopwatch.StartNew();
    var ping = await Completion(latency.SendRequest(new ProtoProxyPingReq()));
    Console.WriteLine($"ProtoProxyPingReq: {ping.OperationResult}, {Describe(ping.Response)}, round trip {roundTrip.Elapsed.TotalMilliseconds:F1} ms");

    // This pipeline is built by hand, with no manager. The final handler is where its inbound
    // messages arrive.
    var final = container.Resolve<IFactory<IFinalInboundHandler>>().Create();
    var pipeline = container.Resolve<IServerProxyAdvancedLatencyMeasurePipelineFactory>()
        .Create(final, LoggerFactory.GetLoggerFactory("advanced-latency"));
    var body = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
    // Both handlers are attached before connecting, so neither the body nor a failure can arrive
    // unobserved.
    final.On<AdvancedLatencyResponseMessage>().Received += response => body.TrySetResult(response.ResponseBody);
    final.On<PipelineFailureMessage>().Received += failure => body.TrySetException(failure.Exception);
    // The connect message goes first. Connecting runs on the caller's thread in the channel, so
    // the request that follows is written to an authenticated stream.
    pipeline.SendOutboundStream(new ConnectToEndPointMessage(endPoint));
    pipeline.SendOutboundStream(new AdvancedLatencyRequestMessage(endPoint.GetHostOrIp(), endPoint.Port));
    Console.WriteLine($"Advanced latency body: {await body.Task.WaitAsync(waitLimit)}");
    // Closes the hand-built pipeline's channel. The "latency" manager is disconnected separately.
    pipeline.SendOutboundStream(new DisconnectMessage());
    latency.Disconnect(DisconnectReason.UserRequest);
    return 0;
}
catch (Exception exception)
{
    // GetBaseException reduces wrapped exceptions to the innermost one, so only the root message
    // is printed.
    Console.WriteLine($"Failed: {exception.GetBaseException().Message}");
    return 1;
}

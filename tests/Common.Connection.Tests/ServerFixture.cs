/*
 * Starts two StandInServer instances on loopback, one normal and one in maintenance mode, and
 * shares them across the test collection defined at the bottom. The static helpers run work on the
 * main thread through MainThreadDispatcher and turn the results into tasks. They also connect a
 * pipeline manager and wait until it reports authentication, await a server request's completion,
 * and query a server's open connections over HTTPS. The connect and completion waits are bounded
 * by WaitLimit, so a stalled connection fails the test instead of hanging it.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Common.Connection.Connection;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.PipelineManagement;
using Common.Connection.Connection.ServerRequests;
using Common.Domain.Connection;
using Core.Container;
using Core.Framework.Extension.Cancellation;
using Core.Framework.Extension.Threading;
using ProxyServer;
using Xunit;

namespace Common.Connection.Tests
{
    /// <summary>
    /// The stand-in server on a loopback port, once as it is and once under maintenance.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public static readonly TimeSpan WaitLimit = TimeSpan.FromSeconds(15);

        public ServerFixture()
        {
            // Port 0 lets the operating system pick a free port, and tests read it back through
            // the Port property.
            Server = new StandInServer(IPAddress.Loopback, 0, false, StandInServer.LoadCertificate());
            MaintenanceServer = new StandInServer(IPAddress.Loopback, 0, true, StandInServer.LoadCertificate());
            Server.Start();
            MaintenanceServer.Start();
        }

        public StandInServer Server { get; }

        public StandInServer MaintenanceServer { get; }

        public static ConnectionEndPoint EndPoint(StandInServer server) => new ConnectionEndPoint("localhost", "127.0.0.1", server.Port);

        /// <summary>
        /// The action is wrapped as a function returning 0 so both overloads share one
        /// implementation.
        /// </summary>
        public static Task OnMain(Action action) => OnMain(() => { action(); return 0; });

        public static Task<T> OnMain<T>(Func<T> func)
        {
            // RunContinuationsAsynchronously keeps awaiting code from running inline on the main
            // thread when SetResult is called there.
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            new MainThreadDispatcher().ExecuteAsync(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception exception)
                {
                    // Exceptions are moved into the task so the awaiting test sees them instead of
                    // the dispatcher.
                    result.SetException(exception);
                }
            }, DispatcherPriority.Normal, PublicCancellationToken.None);
            return result.Task;
        }

        public static async Task<IPipelineManager> ConnectAsync<TPipelineFactory>(ModuleContainer container, StandInServer server)
        {
            var manager = container.Resolve<IPipelineManagerFactory<TPipelineFactory, IPipelineManager>>().Create(typeof(TPipelineFactory).Name);
            var authenticated = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // Both handlers are attached before Connect in the same main-thread call, so neither
            // event can fire before a subscriber exists.
            await OnMain(() =>
            {
                manager.Authenticated += () => authenticated.TrySetResult();
                // A pipeline failure fails the wait with its exception, and the TrySet calls keep
                // a second event from throwing.
                manager.PipelineFailureMessageReceived += failure => authenticated.TrySetException(failure.Exception);
                manager.Connect(new ConnectToEndPointMessage(EndPoint(server)));
            });
            await authenticated.Task.WaitAsync(WaitLimit);
            return manager;
        }

        /// <summary>
        /// The request's result, with the thread that completed it. Called on the main thread where
        /// the request was sent there, so no completion comes before the subscription.
        /// </summary>
        public static Task<(OperationResultArgs Result, Thread Thread)> Completion(IServerRequest request)
        {
            var completion = new TaskCompletionSource<(OperationResultArgs, Thread)>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                request.Complete += result => completion.TrySetResult((result, Thread.CurrentThread));
            }
            catch (InvalidOperationException)
            {
                // Subscribing throws InvalidOperationException once the request has already
                // completed, so the stored result is used instead, with no thread to report.
                completion.TrySetResult((((ServerRequest)request).Result, null));
            }

            return completion.Task.WaitAsync(WaitLimit);
        }

        /// <summary>
        /// The server's open connections, read over its own HTTPS endpoint.
        /// </summary>
        public static async Task<JsonElement[]> ConnectionsAsync(StandInServer server)
        {
            using var http = new HttpClient();
            // The port is the one the operating system assigned, and the response is read as a
            // JSON array with one element per connection.
            var json = await http.GetStringAsync($"https://localhost:{server.Port}/connections");
            return JsonDocument.Parse(json).RootElement.EnumerateArray().ToArray();
        }

        public void Dispose()
        {
            Server.Dispose();
            MaintenanceServer.Dispose();
        }
    }

    /// <summary>
    /// Tests in the collection named by Name share one ServerFixture, so both servers start once
    /// for all of them.
    /// </summary>
    [CollectionDefinition(Name)]
    public sealed class ServerCollection : ICollectionFixture<ServerFixture>
    {
        public const string Name = "stand-in server";
    }
}

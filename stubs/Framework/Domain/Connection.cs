// Stand-in for the outside Common.Domain assembly: request results, errors and connection states.
using System;
using System.Threading;

namespace Common.Domain.Connection
{
    public enum OperationResult
    {
        Ok,
        Error,
        Timeout,
        TimeoutExpired,
        ConfirmationRequired,
        ConnectionError
    }

    public class OperationResultArgs
    {
        public OperationResultArgs(OperationResult operationResult, object response)
        {
            OperationResult = operationResult;
            Response = response;
        }

        public OperationResult OperationResult { get; }

        public object Response { get; }

        public bool Succeed => OperationResult == OperationResult.Ok;
    }

    public interface IServerRequest
    {
        event Action<OperationResultArgs> Complete;

        event Action Success;

        string ClientMessageId { get; }
    }

    public class Error
    {
        public Error(string code, string description = null)
        {
            Code = code;
            Description = description;
        }

        public string Code { get; }

        public string Description { get; }
    }

    public class ConnectionError : Error
    {
        public ConnectionError(string description) : base(string.Empty, description)
        {
        }
    }

    public enum DisconnectReason
    {
        UserRequest,
        UnplannedDrop,
        Timeout
    }

    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }

    public enum AuthenticationError
    {
        Unknown,
        OtherError,
        NotSupported,
        BadCredentials,
        TokenExpired,
        AlreadyVerifiedError
    }

    public interface IProxyInfo
    {
        bool UseIPAddress { get; }

        string IPAddress { get; }

        string HostName { get; }
    }
}

namespace Common.Domain.Promises.Requests
{
    using Common.Domain.Connection;

    public static class ServerRequestExtensions
    {
        /// <summary>
        /// Calls the action once, when the request completes.
        /// </summary>
        public static void OnComplete(this IServerRequest request, Action<OperationResultArgs> action)
        {
            void Handler(OperationResultArgs args)
            {
                request.Complete -= Handler;
                action(args);
            }

            request.Complete += Handler;
        }
    }
}

namespace Common.Domain.Promises
{
    /// <summary>
    /// Completes once; after its token is cancelled it does not complete.
    /// </summary>
    public abstract class Promise<T>
    {
        private readonly CancellationToken _cancellationToken;

        protected Promise(CancellationToken? cancellationToken)
        {
            _cancellationToken = cancellationToken ?? CancellationToken.None;
        }

        public event Action<T> Completed;

        protected void RaiseCompleted(T result)
        {
            if (!_cancellationToken.IsCancellationRequested)
                Completed?.Invoke(result);
        }
    }
}

namespace Common.Domain.Connection.Promises
{
    using Common.Domain.Connection;

    public class PromiseResultWithResponse
    {
        public PromiseResultWithResponse(bool succeed, object response, Error error)
        {
            Succeed = succeed;
            Response = response;
            Error = error;
        }

        public bool Succeed { get; }

        public object Response { get; }

        public Error Error { get; }
    }
}

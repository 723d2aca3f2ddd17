/*
 * Runs every inbound and outbound message through one chain of tasks on the supplied
 * TaskScheduler, so sends happen one after another in the order the handle methods queued them.
 * Each handle method takes _syncObject, decides whether the message is final and passes a send
 * closure to HandleMessage, which either refuses it or hands it to SendMessage. A fault in any
 * link cancels the shared token source, marks the handler disconnected and reports a
 * PipelineFailureMessage inbound. After that, only final messages are still queued.
 */
using System.Threading;
using System.Threading.Tasks;

using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Channel.Messages;
using Common.Connection.Connection.Pipelines;

using Core.Framework.Extension.Application.Instrumentation.Log;
using Core.Framework.Extension.Extensions;

namespace Common.Connection.Handlers
{
    public sealed class EnqueueHandler : IOutboundHandler, IInboundHandler
    {
        /// <summary>
        /// Guards _task, _isDisconnected and _cancellationTokenSource. The fault continuation also
        /// takes it, and that continuation runs on the scheduler outside the caller's lock.
        /// </summary>
        private readonly object _syncObject = new object();
        private readonly ILogger _logger;
        private readonly TaskScheduler _taskScheduler;

        /// <summary>
        /// Token given to ordinary messages; cancelling it drops every ordinary continuation still
        /// waiting in the chain.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Set once a final message is queued or a send faults. From then on, non-final messages
        /// are refused and disposed by the caller.
        /// </summary>
        private bool _isDisconnected;
        /// <summary>
        /// Tail of the send chain; null until the first message is queued.
        /// </summary>
        private Task _task;

        public EnqueueHandler(TaskScheduler taskScheduler, ILogger logger)
        {
            _taskScheduler = taskScheduler;
            _logger = logger;
        }

        public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
        {
            lock (_syncObject)
            {
                // A disconnect or failure report ends the inbound stream, and these are still
                // queued after _isDisconnected is set.
                var isFinalMessage = message is DisconnectedMessage || message is PipelineFailureMessage;
                bool isMessageProcessing = HandleMessage(
                    context,
                    () =>
                    {
                        try
                        {
                            context.SendInboundStream(message);
                        }
                        catch
                        {
                            _logger.Warn($"Exception while handling message: {message.GetType()}");
                            // The message is disposed before the rethrow, and the rethrow faults
                            // the task so the fault continuation in SendMessage reports it.
                            message.DisposeIfDisposable();
                            throw;
                        }
                    },
                    isFinalMessage);

                // A refused message never reaches a send closure, so it is disposed here instead.
                if (!isMessageProcessing)
                {
                    message.DisposeIfDisposable();
                }
            }
        }

        public void HandleOutboundStream(IOutboundHandlerContext context, IOutboundPipelineMessage message)
        {
            lock (_syncObject)
            {
                var isFinalMessage = message is DisconnectMessage;
                bool isMessageProcessing = HandleMessage(
                    context,
                    () =>
                    {
                        try
                        {
                            context.SendOutboundStream(message);
                        }
                        catch
                        {
                            _logger.Warn($"Exception while sending message: {message.GetType()}");
                            message.DisposeIfDisposable();
                            throw;
                        }
                    },
                    isFinalMessage);

                if (!isMessageProcessing)
                {
                    message.DisposeIfDisposable();
                }
            }
        }

        private void RecreateCancellationTokenSourceIfNeeded()
        {
            // Swaps in a fresh token source only when the chain is idle (no task yet, or the tail
            // has completed), so tokens held by pending continuations are not disposed. The swap
            // also clears a cancellation left by an earlier fault.
            if (_task != null && !_task.IsCompleted)
            {
                return;
            }

            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
        }

        private bool HandleMessage(
            IPipelineHandlerContext context,
            System.Action sendAction,
            bool isFailureMessage)
        {
            // The flag here is the caller's final-message flag. Example: after a
            // DisconnectedMessage an ordinary message returns false here, while a later
            // PipelineFailureMessage is still queued.
            if (_isDisconnected && !isFailureMessage)
            {
                return false;
            }

            RecreateCancellationTokenSourceIfNeeded();

            // Final messages get no token and no OnlyOnRanToCompletion, so they run even after a
            // faulted or cancelled predecessor. Ordinary messages are skipped once the chain has
            // failed or the token is cancelled.
            var cancellationToken = isFailureMessage ? CancellationToken.None : _cancellationTokenSource.Token;
            var continuationOptions = isFailureMessage
                ? TaskContinuationOptions.None
                : TaskContinuationOptions.OnlyOnRanToCompletion;

            SendMessage(context, sendAction, cancellationToken, continuationOptions);

            // Set only after queuing, so the final message itself is still accepted; nothing sets
            // it back to false.
            _isDisconnected = _isDisconnected || isFailureMessage;
            return true;
        }

        private void SendMessage(
            IPipelineHandlerContext context,
            System.Action sendAction,
            CancellationToken cancellationTokenForThisMessage,
            TaskContinuationOptions continuationOptions)
        {
            // An idle chain starts a new Task directly; a pending chain is extended, so messages
            // run strictly in sequence.
            if (_task == null || _task.IsCompleted)
            {
                _task = new Task(sendAction, cancellationTokenForThisMessage);
                _task.Start(_taskScheduler);
            }
            else
            {
                // With OnlyOnRanToCompletion, a faulted or cancelled predecessor makes this
                // continuation cancelled, and each later ordinary continuation follows it, so the
                // rest of the queue is skipped.
                _task = _task.ContinueWith(
                    _ =>
                    {
                        sendAction();
                    },
                    cancellationTokenForThisMessage,
                    continuationOptions,
                    _taskScheduler);
            }

            // if several last tasks faulted, we use the last since we cancel in the first handler
            _task.ContinueWith(
                task =>
                {
                    // Cancels the shared token under the lock so queued ordinary sends stop, then
                    // reports the exception inbound outside the lock. This watcher is registered
                    // with the message's own token, so it is cancelled too if that token is
                    // cancelled first.
                    lock (_syncObject)
                    {
                        _cancellationTokenSource.Cancel();
                        _isDisconnected = true;
                    }

                    context.SendInboundStream(new PipelineFailureMessage(task.Exception));
                },
                cancellationTokenForThisMessage,
                TaskContinuationOptions.OnlyOnFaulted,
                _taskScheduler);
        }
    }
}

/*
 * Moves inbound pipeline messages onto the main thread. Messages from any thread are queued
 * together with their context under a lock. Only the first message after a drain schedules
 * InvokeCallbacks; later ones join the run that is already pending. On the main thread the queue
 * is copied, cleared and the flag reset in one locked step, and then each message is forwarded in
 * arrival order through its own context.
 */
using System.Collections.Generic;

using Common.Connection.Connection.Channel;
using Common.Connection.Connection.Pipelines;

using Core.Framework.Extension.Cancellation;
using Core.Framework.Extension.Threading;

namespace Common.Connection.Handlers.Inbound
{
  public class DispatchToMainThreadHandler : IInboundHandler
  {
    public DispatchToMainThreadHandler(IMainThreadDispatcher mainThreadDispatcher)
    {
      _mainThreadDispatcher = mainThreadDispatcher;
    }

    public void HandleInboundStream(IInboundHandlerContext context, IInboundPipelineMessage message)
    {
      lock(_responses)
      {
        _responses.Add(new DispatcherHandlerContext(context, message));
        // A run is already pending and will pick up this message, so no second run is scheduled.
        if(_wasScheduled)
          return;
        _wasScheduled = true;
      }

      // Called after the lock is released, so the dispatcher call never runs while the queue is
      // locked.
      _mainThreadDispatcher.ExecuteAsync(InvokeCallbacks, DispatcherPriority.Medium, PublicCancellationToken.None);
    }

    private IList<DispatcherHandlerContext> DequeueResponses()
    {
      DispatcherHandlerContext[] responses;
      lock(_responses)
      {
        responses = _responses.ToArray();
        _responses.Clear();
        // Resetting the flag in the same lock as the clear means a message added after this point
        // schedules a new run instead of waiting in an unscheduled queue.
        _wasScheduled = false;
      }
      return responses;
    }

    private void InvokeCallbacks()
    {
      var responses = DequeueResponses();
      if(responses.Count == 0)
        return;

      foreach(var context in responses)
        context.PipelineHandlerContext.SendInboundStream(context.PipelineMessage);
    }

    private readonly List<DispatcherHandlerContext> _responses = new List<DispatcherHandlerContext>();
    private readonly IMainThreadDispatcher _mainThreadDispatcher;
    private bool _wasScheduled;
    private struct DispatcherHandlerContext
    {
      public DispatcherHandlerContext(IPipelineHandlerContext pipelineHandlerContext,
                                      IInboundPipelineMessage pipelineMessage) : this()
      {
        PipelineHandlerContext = pipelineHandlerContext;
        PipelineMessage = pipelineMessage;
      }

      public IPipelineHandlerContext PipelineHandlerContext { get; }
      public IInboundPipelineMessage PipelineMessage { get; }
    }
  }
}

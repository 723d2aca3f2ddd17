/*
 * Makes a network channel bound to one pipeline, taking its logger from the given LoggerFactory.
 */
using Common.Connection.Connection.Pipelines;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Connection.Channel
{
    public interface INetworkChannelFactory
    {
        INetworkChannel Create(IPipeline pipeline, LoggerFactory loggerFactory);
    }
}

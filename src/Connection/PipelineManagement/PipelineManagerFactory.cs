/*
 * Creates pipeline managers that all share one injected pipeline factory, giving each manager a
 * logger factory obtained for its connection name.
 */
using Common.Connection.Connection.PipelineFactories;
using Core.Container;
using Core.Framework.Extension.Application.Instrumentation.Log;

namespace Common.Connection.Connection.PipelineManagement;

public class PipelineManagerFactory<TPipelineFactory, TPipelineManager>
    : IPipelineManagerFactory<TPipelineFactory, TPipelineManager>
    where TPipelineFactory : IPipelineFactory
    where TPipelineManager : IPipelineManager
{
    private readonly TPipelineFactory _pipelineFactory;
    private readonly IFactory<LoggerFactory, IPipelineFactory, TPipelineManager> _pipelineManagerFactory;

    public PipelineManagerFactory(IFactory<LoggerFactory, IPipelineFactory, TPipelineManager> pipelineManagerFactory,
        TPipelineFactory pipelineFactory)
    {
        _pipelineManagerFactory = pipelineManagerFactory;
        _pipelineFactory = pipelineFactory;
    }

    /// <summary>
    /// connectionName only selects the LoggerFactory. The typed pipeline factory is passed on as a
    /// plain IPipelineFactory to the manager factory.
    /// </summary>
    public TPipelineManager Create(string connectionName)
    {
        return _pipelineManagerFactory.Create(LoggerFactory.GetLoggerFactory(connectionName), _pipelineFactory);
    }
}

// Stand-in for the host program's own registrations: the services the library takes from its host.
using Common.Domain.Application.Configuration;
using Core.Container.Build;
using Core.Container.Modules;
using Core.Framework.Extension.Application.Configuration;
using Core.Framework.Extension.FileManagement;
using Core.Framework.Extension.Tasks;
using Core.Framework.Extension.Threading;
using Core.Framework.Extension.Threading.Timers.PowerConsuming;
using Core.Framework.Extension.Time;

namespace Core.Framework.Extension
{
    public sealed class HostModule : IAssemblyModule
    {
        public void RegisterServices(IContainerBuilder builder)
        {
            builder.RegisterSingleInstance<MainThreadDispatcher, IMainThreadDispatcher>();
            builder.RegisterSingleInstance<TaskSchedulersProvider, ITaskSchedulersProvider>();
            builder.RegisterSingleInstance<PowerConsumingMainThreadTimerFactory, IPowerConsumingMainThreadTimerFactory>();
            builder.RegisterSingleInstance<StopwatchFactory, IStopwatchFactory>();
            builder.RegisterSingleInstance<MemoryStreamService, IMemoryStreamService>();
            builder.RegisterSingleInstance<HostSettings, IBuildConfiguration>()
                   .As(typeof(IShowDevelopmentFeatures))
                   .As(typeof(IVerboseLoggingProvider));
        }
    }

    /// <summary>
    /// A release build: no test tools, no development features, no full logging.
    /// </summary>
    public sealed class HostSettings : IBuildConfiguration, IShowDevelopmentFeatures, IVerboseLoggingProvider
    {
        public bool ShowTestTools => false;

        public bool ShowDevelopmentFeatures => false;

        public bool IsFullLogEnabled => false;
    }
}

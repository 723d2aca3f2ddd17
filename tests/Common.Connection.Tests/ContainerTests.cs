/*
 * Builds the module container that the tests start from and checks that the modules' services
 * resolve with the expected sharing. Managers and final inbound handlers are new on each Create,
 * while the buffer pool is one instance per container.
 */
using Common.Connection.Connection.PipelineFactories;
using Common.Connection.Connection.PipelineManagement;
using Common.Connection.Connection.ServerRequests;
using Common.Connection.Connection.Services;
using Common.Connection.Handlers;
using Common.Connection.Handlers.Inbound;
using Common.Connection.Translators;
using Core.Container;
using Core.Framework.Extension;
using Xunit;

namespace Common.Connection.Tests
{
    public class ContainerTests
    {
        /// <summary>
        /// Each call builds a new container from the same four modules. The caller owns it and
        /// disposes it with using.
        /// </summary>
        public static ModuleContainer Build()
        {
            return ModuleContainer.Build(new HostModule(), new AssemblyModule(), new AssemblyModuleForRootContainer(), new GeneratedAssemblyModule());
        }

        [Fact]
        public void AContainerBuiltFromTheModulesResolvesEveryExportedService()
        {
            using var container = Build();

            var managers = container.Resolve<IPipelineManagerFactory<ICIdPipelineFactory, IPipelineManager>>();
            // The factory hands out a separate manager on each Create call.
            Assert.NotSame(managers.Create("first"), managers.Create("second"));
            Assert.NotNull(container.Resolve<ICIdProxyLatencyMeasurePipelineFactory>());
            Assert.NotNull(container.Resolve<IServerProxyAdvancedLatencyMeasurePipelineFactory>());
            Assert.NotNull(container.Resolve<IConnectionPipelineHandlerFactory>());
            Assert.NotNull(container.Resolve<IServerRequestFactory>());
            Assert.NotNull(container.Resolve<ICriticalRequestsDetector>());
            Assert.NotNull(container.Resolve<IServerErrorTranslator>());
            Assert.NotNull(container.Resolve<IProtoTickBarTranslator>());
            Assert.NotNull(container.Resolve<IProtoRangeBarTranslator>());
            // Resolving the buffer pool twice must give the same instance within one container.
            Assert.Same(container.Resolve<IBufferPoolService>(), container.Resolve<IBufferPoolService>());
            var finalHandlers = container.Resolve<IFactory<IFinalInboundHandler>>();
            Assert.NotSame(finalHandlers.Create(), finalHandlers.Create());
        }
    }
}

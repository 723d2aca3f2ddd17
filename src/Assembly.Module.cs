/*
 * Registers the open generic pipeline manager factory and chunky strategy, so the container closes
 * them over whatever type arguments consumers request.
 */
namespace Common.Connection
{
    using Connection.PipelineManagement;

    using Core.Container.Build;
    using Core.Container.Modules;

    public class AssemblyModule : IAssemblyModule
    {
        public void RegisterServices(IContainerBuilder builder)
        {
            builder.RegisterSingleInstanceGeneric(typeof(PipelineManagerFactory<,>)).As(typeof(IPipelineManagerFactory<,>));

            // A new strategy is created per resolution and resolvable both as itself and through
            // its interface.
            builder.RegisterInstancePerDependencyGeneric(typeof(Implementation.Chunks.ChunkyStrategy<,>)).AsSelf()
                   .As(typeof(Common.Connection.Chunks.IChunkyStrategy<,>));
        }
    }
}

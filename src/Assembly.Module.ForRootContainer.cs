/*
 * Registers BufferPoolService as the single IBufferPoolService instance for the container this
 * module is applied to.
 */
namespace Common.Connection
{
    using Connection.Services;

    using Core.Container.Build;
    using Core.Container.Modules;

    public class AssemblyModuleForRootContainer : IAssemblyModule
    {
        public void RegisterServices(IContainerBuilder builder)
        {
            builder.RegisterSingleInstance<BufferPoolService, IBufferPoolService>();
        }
    }
}

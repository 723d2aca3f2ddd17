// Stand-in for the outside Core.Container assembly: a module that registers an assembly's services.
using Core.Container.Build;

namespace Core.Container.Modules
{
    public interface IAssemblyModule
    {
        void RegisterServices(IContainerBuilder builder);
    }
}

using System.CodeDom.Compiler;

using Core.Container.Build;
using Core.Container.Modules;

namespace Common.Connection
{
    [GeneratedCode("cDeployer", null)]
    public class GeneratedAssemblyModule : IAssemblyModule
    {
        public void RegisterServices(IContainerBuilder builder)
        {
        }
    }
}

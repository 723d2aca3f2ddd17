// Stand-in for the outside Core.Container assembly: the export attribute the library's classes carry.
using System;

namespace Core.Container.Attributes
{
    /// <summary>
    /// How many instances a container makes of an exported class; GeneratedAssemblyModule turns
    /// each kind into a lifetime.
    /// </summary>
    public enum InstanceKind
    {
        Singleton,
        OnePerComposition,
        Scoped,
        Instance,
        Create,
        Transient,
        TransientSingleton,
        Contextual,
        InstancePerConnection
    }

    /// <summary>
    /// Names the services a class is registered as, and how many instances it gets; with no kind,
    /// one per container. GeneratedAssemblyModule holds the registrations it stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(params Type[] serviceTypes) : this(InstanceKind.Singleton, serviceTypes)
        {
        }

        public ExportAttribute(Type serviceType, InstanceKind instanceKind) : this(instanceKind, serviceType)
        {
        }

        public ExportAttribute(InstanceKind instanceKind, params Type[] serviceTypes)
        {
        }
    }
}

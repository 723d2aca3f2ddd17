// Stand-in for the outside Core.Container assembly: factories and a container built from modules,
// handed on to Autofac, whose generated Func factories pass the given arguments by type and resolve
// the rest.
using System;
using Autofac;
using Core.Container.Build;
using Core.Container.Modules;

namespace Core.Container
{
    public interface IFactory<out T>
    {
        T Create();
    }

    public interface IFactory<in TArg, out T>
    {
        T Create(TArg arg);
    }

    public interface IFactory<in TArg1, in TArg2, out T>
    {
        T Create(TArg1 arg1, TArg2 arg2);
    }

    /// <summary>
    /// A container that knows the services of the modules it is built from.
    /// </summary>
    public sealed class ModuleContainer : IDisposable
    {
        private readonly IContainer _container;

        private ModuleContainer(IContainer container)
        {
            _container = container;
        }

        public static ModuleContainer Build(params IAssemblyModule[] modules)
        {
            var builder = new ContainerBuilder();
            builder.RegisterGeneric(typeof(Factory<>)).As(typeof(IFactory<>));
            builder.RegisterGeneric(typeof(Factory<,>)).As(typeof(IFactory<,>));
            builder.RegisterGeneric(typeof(Factory<,,>)).As(typeof(IFactory<,,>));

            var containerBuilder = new AutofacContainerBuilder(builder);
            foreach (var module in modules)
                module.RegisterServices(containerBuilder);

            return new ModuleContainer(builder.Build());
        }

        public T Resolve<T>()
        {
            return _container.Resolve<T>();
        }

        public void Dispose()
        {
            _container.Dispose();
        }

        private sealed class Factory<T> : IFactory<T>
        {
            private readonly Func<T> _create;

            public Factory(Func<T> create) { _create = create; }

            public T Create() => _create();
        }

        private sealed class Factory<TArg, T> : IFactory<TArg, T>
        {
            private readonly Func<TArg, T> _create;

            public Factory(Func<TArg, T> create) { _create = create; }

            public T Create(TArg arg) => _create(arg);
        }

        private sealed class Factory<TArg1, TArg2, T> : IFactory<TArg1, TArg2, T>
        {
            private readonly Func<TArg1, TArg2, T> _create;

            public Factory(Func<TArg1, TArg2, T> create) { _create = create; }

            public T Create(TArg1 arg1, TArg2 arg2) => _create(arg1, arg2);
        }
    }
}

// Stand-in for the outside Core.Container assembly: the registration calls the modules make,
// handed on to Autofac.
using System;
using Autofac;
using Autofac.Builder;

namespace Core.Container.Build
{
    public interface IContainerBuilder
    {
        IRegistration RegisterSingleInstance<TImplementation, TService>() where TImplementation : TService;

        IRegistration RegisterInstancePerDependency<TImplementation, TService>() where TImplementation : TService;

        IRegistration RegisterSingleInstanceGeneric(Type implementationType);

        IRegistration RegisterInstancePerDependencyGeneric(Type implementationType);
    }

    /// <summary>
    /// Adds service types to one registration, so they all share its instances.
    /// </summary>
    public interface IRegistration
    {
        IRegistration As(Type serviceType);

        IRegistration AsSelf();
    }

    internal sealed class AutofacContainerBuilder : IContainerBuilder
    {
        private readonly ContainerBuilder _builder;

        public AutofacContainerBuilder(ContainerBuilder builder)
        {
            _builder = builder;
        }

        public IRegistration RegisterSingleInstance<TImplementation, TService>() where TImplementation : TService
        {
            return Register<TImplementation, TService>().SingleInstance();
        }

        public IRegistration RegisterInstancePerDependency<TImplementation, TService>() where TImplementation : TService
        {
            return Register<TImplementation, TService>().InstancePerDependency();
        }

        public IRegistration RegisterSingleInstanceGeneric(Type implementationType)
        {
            return new Registration<object, ReflectionActivatorData, DynamicRegistrationStyle>(
                _builder.RegisterGeneric(implementationType).SingleInstance(), implementationType);
        }

        public IRegistration RegisterInstancePerDependencyGeneric(Type implementationType)
        {
            return new Registration<object, ReflectionActivatorData, DynamicRegistrationStyle>(
                _builder.RegisterGeneric(implementationType).InstancePerDependency(), implementationType);
        }

        private Registration<TImplementation, ConcreteReflectionActivatorData, SingleRegistrationStyle> Register<TImplementation, TService>()
        {
            return new Registration<TImplementation, ConcreteReflectionActivatorData, SingleRegistrationStyle>(
                _builder.RegisterType<TImplementation>().As<TService>(), typeof(TImplementation));
        }

        private sealed class Registration<TLimit, TActivatorData, TStyle> : IRegistration
        {
            private readonly IRegistrationBuilder<TLimit, TActivatorData, TStyle> _registration;
            private readonly Type _implementationType;

            public Registration(IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration, Type implementationType)
            {
                _registration = registration;
                _implementationType = implementationType;
            }

            public IRegistration As(Type serviceType)
            {
                _registration.As(serviceType);
                return this;
            }

            public IRegistration AsSelf()
            {
                return As(_implementationType);
            }

            public Registration<TLimit, TActivatorData, TStyle> SingleInstance()
            {
                _registration.SingleInstance();
                return this;
            }

            public Registration<TLimit, TActivatorData, TStyle> InstancePerDependency()
            {
                _registration.InstancePerDependency();
                return this;
            }
        }
    }
}

// Stand-in for the MugenMvvmToolkit package: the service locator and its IoC container.
using System.Reflection;
using System.Runtime.ExceptionServices;
using MugenMvvmToolkit.Infrastructure;
using MugenMvvmToolkit.Infrastructure.Presenters;
using MugenMvvmToolkit.Infrastructure.Validation;
using MugenMvvmToolkit.Interfaces;
using MugenMvvmToolkit.Interfaces.Presenters;
using MugenMvvmToolkit.Models;

namespace MugenMvvmToolkit
{
    public static class ToolkitServiceProvider
    {
        private static IocContainer iocContainer;

        /// <summary>
        /// Made on first use with the toolkit's own services bound; may be replaced.
        /// </summary>
        public static IocContainer IocContainer
        {
            get => LazyInitializer.EnsureInitialized(ref iocContainer);
            set => iocContainer = value;
        }

        public static T Get<T>()
        {
            return IocContainer.Get<T>();
        }
    }
}

namespace MugenMvvmToolkit.Infrastructure
{
    /// <summary>
    /// Resolves bound services; an unbound concrete class is created anew through its widest public
    /// constructor, whose parameters are resolved in turn.
    /// </summary>
    public class IocContainer
    {
        private readonly Dictionary<Type, Func<object>> bindings = new Dictionary<Type, Func<object>>();

        public IocContainer()
        {
            BindToConstant(this);
            Bind<IViewModelProvider, ViewModelProvider>(DependencyLifecycle.SingleInstance);
            Bind<IViewModelPresenter, ViewModelPresenter>(DependencyLifecycle.SingleInstance);
            Bind<IValidatorProvider, ValidatorProvider>(DependencyLifecycle.SingleInstance);
        }

        public void BindToConstant<T>(T constant)
        {
            lock (bindings)
                bindings[typeof(T)] = () => constant;
        }

        public void Bind<TService, TImplementation>(DependencyLifecycle lifecycle) where TImplementation : TService
        {
            Func<object> create = () => Create(typeof(TImplementation));
            if (lifecycle == DependencyLifecycle.SingleInstance)
            {
                var instance = new Lazy<object>(create);
                create = () => instance.Value;
            }

            lock (bindings)
                bindings[typeof(TService)] = create;
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        public object Get(Type service)
        {
            Func<object> create;
            lock (bindings)
                bindings.TryGetValue(service, out create);
            if (create != null)
                return create();
            if (service.IsAbstract)
                throw new InvalidOperationException($"Nothing is bound to {service}.");
            return Create(service);
        }

        private object Create(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}

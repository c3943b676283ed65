// Stand-in for MvvmCross' IoC container: factories, singletons, lazy singletons and constructor
// injection. A constructor is chosen, longest first, whose parameters are all registered (or
// optional); each parameter is resolved from the registrations.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace MvvmCross.IoC
{
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private static IMvxIoCProvider _instance;

        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        public static IMvxIoCProvider Instance
        {
            get
            {
                // The container is made on first read here, while in MvvmCross Instance stays null
                // until Initialize runs.
                if (_instance == null)
                    Interlocked.CompareExchange(ref _instance, new MvxIoCProvider(), null);
                return _instance;
            }
        }

        /// <summary>Replaces the container with an empty one (a setup starts from this).</summary>
        public static IMvxIoCProvider Initialize()
        {
            // This stub always discards the old container, while MvvmCross' Initialize returns the
            // existing instance when one is set.
            _instance = new MvxIoCProvider();
            return _instance;
        }

        public bool CanResolve(Type type)
        {
            lock (_resolvers)
                return _resolvers.ContainsKey(type);
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public object Resolve(Type type)
        {
            Func<object> resolver;
            lock (_resolvers)
            {
                if (!_resolvers.TryGetValue(type, out resolver))
                    throw new InvalidOperationException($"No registration for {type.FullName}");
            }
            return resolver();
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            resolved = null;
            if (!CanResolve(typeof(T)))
                return false;
            resolved = Resolve<T>();
            return true;
        }

        public object IoCConstruct(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .ToList();
            // Shorter constructors are tried when a longer one cannot be filled, while MvvmCross
            // takes only the one with the most parameters and throws MvxIoCResolveException (not
            // InvalidOperationException) when a parameter cannot be resolved.
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                if (parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                {
                    var arguments = parameters
                        .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                        .ToArray();
                    return constructor.Invoke(arguments);
                }
            }

            var missing = constructors.FirstOrDefault()?.GetParameters()
                .Where(p => !CanResolve(p.ParameterType))
                .Select(p => p.ParameterType.FullName);
            throw new InvalidOperationException(
                $"Cannot construct {type.FullName}: no registration for {string.Join(", ", missing ?? new[] { "(no public constructor)" })}");
        }

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            Register(typeof(TInterface), () => constructor());
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            Register(typeof(TInterface), () => theObject);
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            RegisterSingleton(typeof(TInterface), () => theConstructor());
        }

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            var lazy = new Lazy<object>(theConstructor, LazyThreadSafetyMode.ExecutionAndPublication);
            Register(tInterface, () => lazy.Value);
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));
        }

        private void Register(Type type, Func<object> resolver)
        {
            lock (_resolvers)
                _resolvers[type] = resolver;
        }
    }
}

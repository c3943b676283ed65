// Stand-in for MvvmCross' type-scan registration:
// CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton().
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.IoC
{
    public class MvxTypeAndInterfaces
    {
        public MvxTypeAndInterfaces(Type implementationType, IEnumerable<Type> serviceTypes)
        {
            ImplementationType = implementationType;
            ServiceTypes = serviceTypes.ToList();
        }

        public Type ImplementationType { get; }

        public IList<Type> ServiceTypes { get; }
    }

    public static class MvxTypeExtensions
    {
        /// <summary>Non-abstract, non-generic classes of the assembly with a public constructor.</summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException exception)
            {
                types = exception.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => t.IsClass
                && !t.IsAbstract
                && !t.IsGenericTypeDefinition
                && !t.Name.Contains("<")
                && t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Any());
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
        {
            return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        }

        public static IEnumerable<MvxTypeAndInterfaces> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new MvxTypeAndInterfaces(t, t.GetInterfaces()));
        }

        /// <summary>One instance per implementation type, built on first use, under each of its interfaces.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<MvxTypeAndInterfaces> pairs)
        {
            var ioc = Mvx.IoCProvider;
            foreach (var pair in pairs)
            {
                var implementationType = pair.ImplementationType;
                var instance = new Lazy<object>(() => ioc.IoCConstruct(implementationType));
                foreach (var serviceType in pair.ServiceTypes)
                    ioc.RegisterSingleton(serviceType, () => instance.Value);
            }
        }
    }
}

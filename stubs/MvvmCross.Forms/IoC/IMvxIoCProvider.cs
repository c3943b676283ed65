// Stand-in for MvvmCross' IMvxIoCProvider: the members the app and the navigation call.
using System;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve(Type type);

        T Resolve<T>() where T : class;

        object Resolve(Type type);

        bool TryResolve<T>(out T resolved) where T : class;

        /// <summary>Builds a type by constructor injection, without registering it.</summary>
        object IoCConstruct(Type type);

        /// <summary>The factory runs on every Resolve.</summary>
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;

        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;

        /// <summary>The factory runs on the first Resolve; its result is kept.</summary>
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;

        void RegisterSingleton(Type tInterface, Func<object> theConstructor);

        void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface;
    }
}

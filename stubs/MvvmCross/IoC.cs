// Stand-in for MvvmCross 7 core (not served): the static Mvx entry, the IoC container (IMvxIoCProvider) with constructor
// injection and lazy singletons, its registration extensions, the CreatableTypes()/EndingWith()/AsInterfaces()/RegisterAsLazySingleton()
// convention chain, MvxSingleton and PreserveAttribute.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Base;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>The app-wide container; made on first use.</summary>
        public static IMvxIoCProvider IoCProvider => MvxIoCProvider.Instance ?? MvxIoCProvider.Initialize();
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }
}

namespace MvvmCross.Base
{
    /// <summary>Base of the app-wide singletons (IoC container, setup singleton).</summary>
    public abstract class MvxSingleton : IDisposable
    {
        public void Dispose() => Dispose(true);

        protected virtual void Dispose(bool isDisposing) { }
    }

    public abstract class MvxSingleton<TInterface> : MvxSingleton where TInterface : class
    {
        public static TInterface Instance { get; private set; }

        protected MvxSingleton()
        {
            // A second instance throws InvalidOperationException in this stub, whereas MvvmCross
            // throws its own MvxException here.
            if (Instance != null)
                throw new InvalidOperationException("You cannot create more than one instance of MvxSingleton " + typeof(TInterface).Name);
            Instance = this as TInterface;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && ReferenceEquals(Instance, this))
                Instance = null;
        }
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        bool CanResolve(Type type);
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool TryResolve<T>(out T resolved) where T : class;
        bool TryResolve(Type type, out object resolved);
        T Create<T>() where T : class;
        object Create(Type type);
        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void RegisterType(Type t, Func<object> constructor);
        void RegisterType(Type tFrom, Type tTo);
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton(Type tInterface, object theObject);
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    /// <summary>
    /// The container. A registration is a dynamic type (new instance per resolve), a singleton instance or a lazy singleton
    /// (built on first resolve, then kept). IoCConstruct builds any concrete type through the public constructor with the
    /// fewest parameters among those whose parameters all resolve (an optional parameter that does not resolve takes its
    /// default); a resolve cycle throws instead of overflowing the stack.
    /// </summary>
    public class MvxIoCProvider : MvxSingleton<IMvxIoCProvider>, IMvxIoCProvider
    {
        abstract class Resolver
        {
            public abstract object Resolve();
        }

        sealed class InstanceResolver : Resolver
        {
            readonly object _instance;
            public InstanceResolver(object instance) { _instance = instance; }
            public override object Resolve() => _instance;
        }

        sealed class DynamicResolver : Resolver
        {
            readonly Func<object> _constructor;
            public DynamicResolver(Func<object> constructor) { _constructor = constructor; }
            public override object Resolve() => _constructor();
        }

        sealed class LazySingletonResolver : Resolver
        {
            readonly object _lock = new object();
            Func<object> _constructor;
            object _instance;
            public LazySingletonResolver(Func<object> constructor) { _constructor = constructor; }

            public override object Resolve()
            {
                lock (_lock)
                {
                    if (_constructor != null)
                    {
                        _instance = _constructor();
                        _constructor = null;
                    }
                    return _instance;
                }
            }
        }

        readonly object _lock = new object();
        readonly Dictionary<Type, Resolver> _resolvers = new Dictionary<Type, Resolver>();
        [ThreadStatic] static HashSet<Type> _resolving;

        public static IMvxIoCProvider Initialize()
        {
            lock (typeof(MvxIoCProvider))
                return Instance ?? new MvxIoCProvider();
        }

        protected MvxIoCProvider()
        {
            RegisterSingleton<IMvxIoCProvider>(this);
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_lock)
                return _resolvers.ContainsKey(type);
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (!TryResolve(type, out var resolved))
                throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
            return resolved;
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var ok = TryResolve(typeof(T), out var value);
            resolved = value as T;
            return ok;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Resolver resolver;
            lock (_lock)
                _resolvers.TryGetValue(type, out resolver);
            if (resolver == null)
            {
                resolved = null;
                return false;
            }
            resolved = Guarded(type, resolver.Resolve);
            return true;
        }

        public T Create<T>() where T : class => Resolve<T>();

        public object Create(Type type) => Resolve(type);

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom => RegisterType(typeof(TFrom), typeof(TTo));

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class => RegisterType(typeof(TInterface), () => constructor());

        public void RegisterType(Type t, Func<object> constructor) => Set(t, new DynamicResolver(constructor));

        public void RegisterType(Type tFrom, Type tTo) => Set(tFrom, new DynamicResolver(() => IoCConstruct(tTo)));

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class => RegisterSingleton(typeof(TInterface), theObject);

        public void RegisterSingleton(Type tInterface, object theObject) => Set(tInterface, new InstanceResolver(theObject));

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class => RegisterSingleton(typeof(TInterface), () => theConstructor());

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor) => Set(tInterface, new LazySingletonResolver(theConstructor));

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type) => Construct(type);

        void Set(Type type, Resolver resolver)
        {
            lock (_lock)
                _resolvers[type] = resolver;
        }

        static object Guarded(Type type, Func<object> build)
        {
            var resolving = _resolving ?? (_resolving = new HashSet<Type>());
            if (!resolving.Add(type))
                throw new MvxIoCResolveException("Circular reference while resolving " + type.FullName);
            try
            {
                return build();
            }
            finally
            {
                resolving.Remove(type);
            }
        }

        object Construct(Type type)
        {
            if (type.IsAbstract || type.IsInterface)
                throw new MvxIoCResolveException("Cannot construct abstract type or interface " + type.FullName);
            var failures = new List<string>();
            foreach (var constructor in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public).OrderBy(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                string missing = null;
                for (var i = 0; i < parameters.Length && missing == null; i++)
                {
                    if (CanResolve(parameters[i].ParameterType))
                        arguments[i] = Resolve(parameters[i].ParameterType);
                    else if (parameters[i].IsOptional)
                        arguments[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
                    else
                        missing = parameters[i].ParameterType.FullName;
                }
                if (missing == null)
                {
                    try
                    {
                        return constructor.Invoke(arguments);
                    }
                    catch (TargetInvocationException ex) when (ex.InnerException != null)
                    {
                        throw new MvxIoCResolveException("Failed to construct " + type.FullName + ": " + ex.InnerException.Message, ex.InnerException);
                    }
                }
                failures.Add("(" + string.Join(", ", parameters.Select(p => p.ParameterType.Name)) + ") lacks " + missing);
            }
            throw new MvxIoCResolveException("Failed to construct " + type.FullName + ": no public constructor whose parameters resolve; "
                                             + string.Join("; ", failures));
        }
    }

    /// <summary>
    /// This stub derives the exception straight from Exception, while in MvvmCross it derives from
    /// MvxException, so a handler that catches MvxException does not catch it here.
    /// </summary>
    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message) : base(message) { }
        public MvxIoCResolveException(string message, Exception innerException) : base(message, innerException) { }
    }

    public static class MvxIoCContainerExtensions
    {
        public static TType ConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class where TType : class, TInterface
        {
            var instance = ioc.IoCConstruct<TType>();
            ioc.RegisterSingleton<TInterface>(instance);
            return instance;
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>(this IMvxIoCProvider ioc)
            where TInterface : class where TType : class, TInterface
            => ioc.RegisterSingleton<TInterface>(() => ioc.IoCConstruct<TType>());

        public static void LazyConstructAndRegisterSingleton<TInterface>(this IMvxIoCProvider ioc, Func<TInterface> constructor)
            where TInterface : class
            => ioc.RegisterSingleton(constructor);

        public static void LazyConstructAndRegisterSingleton(this IMvxIoCProvider ioc, Type tInterface, Type tType)
            => ioc.RegisterSingleton(tInterface, () => ioc.IoCConstruct(tType));

        public static object ConstructAndRegisterSingleton(this IMvxIoCProvider ioc, Type tInterface, Type tType)
        {
            var instance = ioc.IoCConstruct(tType);
            ioc.RegisterSingleton(tInterface, instance);
            return instance;
        }

        public static void RegisterType<TType>(this IMvxIoCProvider ioc) where TType : class => ioc.RegisterType(typeof(TType), typeof(TType));
    }

    /// <summary>An interface (or the type itself) and the concrete type that serves it, made by AsInterfaces().</summary>
    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
        {
            ImplementationType = implementationType;
            ServiceTypes = serviceTypes;
        }

        public List<Type> ServiceTypes { get; }
        public Type ImplementationType { get; }
    }

    /// <summary>The registration-by-convention chain: CreatableTypes().EndingWith("Service").AsInterfaces().RegisterAsLazySingleton().</summary>
    public static class MvxTypeExtensions
    {
        /// <summary>Concrete classes with a public constructor (the ones the container can build).</summary>
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            return types.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                                    && t.GetConstructors(BindingFlags.Instance | BindingFlags.Public).Any());
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith) => types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types, params Type[] interfaces)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().Where(interfaces.Contains).ToList(), t));

        /// <summary>One lazily built instance per implementation type, shared by all its service types.</summary>
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var ioc = Mvx.IoCProvider;
            foreach (var pair in pairs.ToList())
            {
                if (!pair.ServiceTypes.Any())
                    continue;
                var implementation = pair.ImplementationType;
                var gate = new object();
                object instance = null;
                Func<object> shared = () => { lock (gate) return instance ?? (instance = ioc.IoCConstruct(implementation)); };
                foreach (var serviceType in pair.ServiceTypes)
                    ioc.RegisterSingleton(serviceType, shared);
            }
        }
    }
}

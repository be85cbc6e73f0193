// Stand-in for MvvmCross (not served here): a small IoC container with singletons, types and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Exceptions;

namespace MvvmCross.IoC
{
    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message) : base(message)
        {
        }
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        // One reentrant lock: lazy singletons are built under it, so each is built once.
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        /// <summary>
        /// Makes a fresh, empty container and sets it as Mvx.IoCProvider.
        /// </summary>
        public static IMvxIoCProvider Initialize()
        {
            // Every call replaces the container, so a second call drops all earlier registrations.
            // MvvmCross's Initialize instead returns the existing instance when one is already
            // set.
            var provider = new MvxIoCProvider();
            Mvx.IoCProvider = provider;
            return provider;
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        public bool CanResolve(Type type)
        {
            lock (_lock)
            {
                return _resolvers.ContainsKey(type);
            }
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (!TryResolve(type, out var resolved))
            {
                throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}");
            }
            return resolved;
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var found = TryResolve(typeof(T), out var value);
            resolved = (T)value;
            return found;
        }

        public bool TryResolve(Type type, out object resolved)
        {
            lock (_lock)
            {
                if (!_resolvers.TryGetValue(type, out var resolver))
                {
                    resolved = null;
                    return false;
                }
                resolved = resolver();
                return true;
            }
        }

        public T GetSingleton<T>() where T : class => Resolve<T>();

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        /// <summary>
        /// Builds the type with the public constructor that has the most parameters it can fill
        /// from the container (or from their default values).
        /// </summary>
        public object IoCConstruct(Type type)
        {
            // MvvmCross takes only the constructor with the most parameters and throws when one of
            // them cannot be resolved. This stub falls back to the next shorter constructor, so a
            // class with constructors (IFoo, IBar) and () is built with () when IBar is not
            // registered.
            foreach (var constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                var complete = true;
                for (var i = 0; i < parameters.Length && complete; i++)
                {
                    if (TryResolve(parameters[i].ParameterType, out var argument))
                    {
                        arguments[i] = argument;
                    }
                    else if (parameters[i].HasDefaultValue)
                    {
                        arguments[i] = parameters[i].DefaultValue;
                    }
                    else
                    {
                        complete = false;
                    }
                }
                if (complete)
                {
                    return constructor.Invoke(BindingFlags.DoNotWrapExceptions, null, arguments, null);
                }
            }
            throw new MvxIoCResolveException($"Failed to construct {type.FullName}: no public constructor whose parameters are all registered");
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            RegisterSingleton(typeof(TInterface), theObject);
        }

        public void RegisterSingleton(Type tInterface, object theObject)
        {
            SetResolver(tInterface, () => theObject);
        }

        /// <summary>
        /// The constructor runs on the first resolve only; a constructor that needs its own type fails.
        /// </summary>
        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            object instance = null;
            var constructing = false;
            SetResolver(typeof(TInterface), () =>
            {
                if (instance == null)
                {
                    if (constructing)
                    {
                        throw new MvxIoCResolveException($"Circular dependency while constructing {typeof(TInterface).FullName}");
                    }
                    constructing = true;
                    try
                    {
                        instance = theConstructor();
                    }
                    finally
                    {
                        constructing = false;
                    }
                }
                return instance;
            });
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
        {
            RegisterType(typeof(TFrom), typeof(TTo));
        }

        public void RegisterType<TInterface>(Func<TInterface> constructor) where TInterface : class
        {
            SetResolver(typeof(TInterface), () => constructor());
        }

        public void RegisterType(Type tFrom, Type tTo)
        {
            SetResolver(tFrom, () => IoCConstruct(tTo));
        }

        private void SetResolver(Type type, Func<object> resolver)
        {
            lock (_lock)
            {
                _resolvers[type] = resolver;
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace XLib.Services
{
    /// <summary>
    /// Service locator: a platform registers the implementation type of each service it offers,
    /// and Get creates one shared instance of it on first use. An unregistered service is null.
    /// </summary>
    public static class XServices
    {
        static readonly Dictionary<Type, Type> _implementations = new Dictionary<Type, Type>();
        static readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();
        static readonly object _lock = new object();

        public static void Register<TService, TImplementation>() where TImplementation : class, TService
        {
            lock (_lock)
            {
                _implementations[typeof(TService)] = typeof(TImplementation);
                _instances.Remove(typeof(TService));
            }
        }

        public static T Get<T>() where T : class
        {
            lock (_lock)
            {
                if (_instances.TryGetValue(typeof(T), out object instance))
                    return (T)instance;
                if (!_implementations.TryGetValue(typeof(T), out Type implementation))
                    return null;
                T created = (T)Activator.CreateInstance(implementation);
                _instances[typeof(T)] = created;
                return created;
            }
        }

        public static T GetRequired<T>() where T : class
        {
            return Get<T>() ?? throw new InvalidOperationException($"No {typeof(T).Name} service is registered.");
        }

        /// <summary>
        /// Forgets the instances made so far (the registrations stay), disposing them if asked.
        /// </summary>
        public static void ClearInstances(bool dispose)
        {
            lock (_lock)
            {
                if (dispose)
                    foreach (object instance in _instances.Values)
                        (instance as IDisposable)?.Dispose();
                _instances.Clear();
            }
        }
    }
}

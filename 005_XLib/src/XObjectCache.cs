using System;
using System.Collections.Generic;

namespace XLib
{
	/// <summary>
	/// Sets up a cache of object instances:
	/// * Register: key -> object creator for instances
	/// * Get: key -> instance
	/// This handles the creation and provides the instances. The instances are made by the object creators.
	/// </summary>
	public class XObjectCache<TKey, TObjectType> where TObjectType : class
	{
		/// <summary>
		/// A name for this cache.
		/// </summary>
		public readonly string CacheName;

		private readonly object _lock = new object();
		private readonly Dictionary<TKey, Func<TObjectType>> _creators = new Dictionary<TKey, Func<TObjectType>>();
		private readonly Dictionary<TKey, TObjectType> _instances = new Dictionary<TKey, TObjectType>();

		/// <summary>
		/// Creates a new instance of <see cref="XObjectCache{TKey, TObjectType}"/>.
		/// </summary>
		/// <param name="cacheName">A name for this cache. If not set, the name of the cache's type is used.</param>
		public XObjectCache(string cacheName = null)
		{
			if (cacheName == null)
				cacheName = GetType().Name;
			CacheName = cacheName;
		}

		/// <summary>
		/// Registers an object creator for a key.
		/// </summary>
		public void Register(TKey key, Func<TObjectType> creator)
		{
			if (!XLog.AssertNotNull(key, "key", "Register"))
				return;
			if (!XLog.AssertNotNull(creator, "creator", "Register"))
				return;
			lock (_lock)
			{
				if (_creators.ContainsKey(key))
					XLog.Warning($"[{CacheName}] Re-registering {key}");
				_creators[key] = creator;
			}
		}

		/// <summary>
		/// Gets an instance registered for a key.
		/// </summary>
		public TObjectType Get(TKey key, bool logMissingCreator = true)
		{
			if (!XLog.AssertArgumentNotNull(key, "key", "Get"))
				return null;

			Func<TObjectType> creator = null;
			lock (_lock)
			{
				// A creator stored as null counts the same as no creator.
				if (!_creators.TryGetValue(key, out creator) || creator == null)
				{
					if (logMissingCreator)
						XLog.Error($"[{CacheName}] No '{"creator"}' registered for {key}!");
					return null;
				}
			}

			try
			{
				lock (_lock)
				{
					if (!_instances.TryGetValue(key, out TObjectType instance))
					{
						// Creation runs inside the lock, so concurrent Gets for one key build a
						// single instance; a creator that calls Get on this cache re-enters the
						// same lock.
						instance = creator();
						// A null result is cached too, so later Gets return null without calling
						// the creator again until instances are cleared.
						_instances[key] = instance;
						if (instance == null)
							return null;
					}
					return instance;
				}
			}
			catch (Exception e)
			{
				XLog.Error(e, $"Failed to create instance for {key}");
				return null;
			}
		}

		/// <summary>
		/// Clears any created instances so the next use of this cache retrieves newly created instances.
		/// </summary>
		/// <param name="disposeInstances">If <c>true</c>, dispose of any existing instances that implement <see cref="IDisposable"/>.</param>
		public void ClearInstances(bool disposeInstances = true)
		{
			lock (_lock)
			{
				foreach (var key in _instances.Keys)
				{
					if (_instances.ContainsKey(key))
						if (_instances[key] != null)
						{
							if (disposeInstances)
							{
								try
								{
									(_instances[key] as IDisposable)?.Dispose();
								}
								catch (Exception e)
								{
									XLog.Error(e);
								}
							}
						}
				}
				// A Dispose failure is logged and the rest are still disposed before all instances
				// are dropped.
				_instances.Clear();
			}
		}
	}
}

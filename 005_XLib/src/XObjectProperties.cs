using System;
using System.Collections.Generic;
using System.Linq;

namespace XLib
{
	/// <summary>
	/// Provides a list of properties and their values to an XObject.
	/// </summary>
	public class XObjectProperties
	{
		/// <summary>
		/// Creates a new, empty X object properties.
		/// </summary>
		public XObjectProperties()
		{
		}

		/// <summary>
		/// The properties in a thread-safe manner.
		/// </summary>
		private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

		/// <summary>
		/// The object for locking the properties.
		/// </summary>
		private readonly object _lockObject = new object();

		/// <summary>
		/// Returns whether the property list is empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				lock (_lockObject)
				{
					return _properties.Count == 0;
				}
			}
		}

		/// <summary>
		/// Returns whether there exists a property for the given name.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			lock (_lockObject)
			{
				return _properties.ContainsKey(propertyName);
			}
		}

		/// <summary>
		/// If the property given by the given name exists, it is removed.
		/// </summary>
		public void RemoveProperty(string propertyName)
		{
			try
			{
				lock (_lockObject)
				{
					if (_properties.ContainsKey(propertyName))
					{
						_properties.Remove(propertyName);
					}
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		/// <summary>
		/// Removes all the properties from this object.
		/// </summary>
		public void Clear()
		{
			try
			{
				lock (_lockObject)
				{
					_properties.Clear();
				}
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

		/// <summary>
		/// Returns the list of property names.
		/// </summary>
		public List<string> PropertyNames
		{
			get { lock (_lockObject) return new List<string>(_properties.Keys); }
		}

		/// <summary>
		/// Returns the list of property names sorted alphabetically.
		/// </summary>
		public List<string> PropertyNamesSorted
		{
			get
			{
				lock (_lockObject)
				{
					var all = new List<string>(_properties.Keys);
					all.Sort();
					return all;
				}
			}
		}

		/// <summary>
		/// Returns the number of properties.
		/// </summary>
		public int Count
		{
			get { lock (_lockObject) return _properties.Count; }
		}

		/// <summary>
		/// Sets the value of the property given by the given name to the given value.
		/// </summary>
		public bool SetProperty(string propertyName, object propertyValue)
		{
			// Null or empty names are rejected and reported as no change.
			if (!XLog.Assert(!string.IsNullOrEmpty(propertyName), "SetProperty", "SetProperty"))
				return false;
			lock (_lockObject)
			{
				// Returns false when the stored value equals the new one, true when the key is new
				// or the value differs, including a null stored value being replaced.
				if (_properties.ContainsKey(propertyName))
				{
					object value = _properties[propertyName];
					if (value == null)
					{
						if (propertyValue == null)
							return false;
					}
					else
						if (value.Equals(propertyValue))
							return false;
				}
				_properties[propertyName] = propertyValue;
				return true;
			}
		}

		/// <summary>
		/// Gets the value of the property given by the given name and of the generic type, or otherwise a null value.
		/// </summary>
		public T GetProperty<T>(string propertyName, T otherwise = default)
		{
			if (!XLog.Assert(!string.IsNullOrEmpty(propertyName), "propertyName", "GetProperty"))
				return otherwise;

			try
			{
				object value;
				lock (_lockObject)
				{
					if (!_properties.TryGetValue(propertyName, out value))
						return otherwise;
				}
				// A stored null gives default(T), not the fallback, so a value type reads as its
				// zero.
				if (value == null)
					return default(T);

				// 'The property value has already the desired requested type.'
				if (value is T)
				{
					return (T)value;
				}

				if (value is long && typeof(T) == typeof(int))
				{
					// 'Property value has type long while expecting type int, converting.'
					XLog.Warning($"Property '{propertyName}' is of type '{value.GetType().Name}' but expected type '{typeof(T).Name}'.");
					// Narrowing cast: a long outside the int range wraps silently.
					value = (int)(long)value;
					return (T)value;
				}

				if (value is int && typeof(T).IsEnum)
				{
					// 'Property value has type int while expecting type enum, converting.'
					XLog.Warning($"Property '{propertyName}' is of type '{value.GetType().Name}' but expected type '{typeof(T).Name}'.");
					// Integers that are not a defined member of the enum fall back to the caller's
					// default.
					if (!Enum.IsDefined(typeof(T), value))
					{
						XLog.Warning($"Property '{propertyName}' has invalid value '{value}'. Using default value '{otherwise}' instead.");
						return otherwise;
					}
					return (T)Enum.ToObject(typeof(T), value);
				}

				// 'No type conversion possible, type is not of the expected type.'
				XLog.Error($"Property '{propertyName}' is of type '{value.GetType().Name}' but expected type '{typeof(T).Name}'.");
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
			return otherwise;
		}

		/// <summary>
		/// Returns the value of the property to the given property name.
		/// </summary>
		public object this[string propertyName]
		{
			// Unlike GetProperty, a missing name throws here instead of returning a default.
			get { lock (_lockObject) { return _properties[propertyName]; } }
		}

		/// <summary>
		/// Copies any properties from the given X object properties to this one.
		/// </summary>
		public int CopyFrom(XObjectProperties properties)
		{
			int count = 0;
			if (properties != null && properties._properties != null)
			{
				// The other object's names are read as a snapshot; each value is then read under
				// its own lock and the count only includes values that actually changed.
				List<string> names = properties.PropertyNames;
				var values = new List<object>(names.Count);
				foreach (string propertyName in names)
					values.Add(properties.GetProperty<object>(propertyName));
				lock (_lockObject)
				{
					for (int i = 0; i < names.Count; i++)
					{
						if (SetProperty(names[i], values[i]))
							count++;
					}
				}
			}
			return count;
		}
	}
}

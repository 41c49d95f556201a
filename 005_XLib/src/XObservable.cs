using System;

namespace XLib
{
	/// <summary>
	/// IMplements an object that observes its value if it has changed, like a property.
	/// </summary>
	public class XObservable<T>
	{
		/// <summary>
		/// Creates a new observable object wrapper instance.
		/// </summary>
		public XObservable(T value)
		{
			this._value = value;
		}

		/// <summary>
		/// Wraps the actual value.
		/// </summary>
		private T _value;

		/// <summary>
		/// Raised if the value has changed.
		/// </summary>
		public event Action Changed;

		/// <summary>
		/// Gets or sets the value, also setting it.
		/// </summary>
		public T Value
		{
			get => _value;
			set => Set(value);
		}

		/// <summary>
		/// Sets the value and returns true if it has changed.
		/// </summary>
		public bool Set(T newValue)
		{
			// Equal or both-null values raise no event; Equals decides equality, so reference
			// types without an override compare by identity.
			if (_value == null && newValue == null)
				return false;
			if (_value != null && newValue != null && _value.Equals(newValue))
				return false;
			_value = newValue;
			NotifyValueChanged();
			return true;
		}

		/// <summary>
		/// Property for whether to notify the Changed event on the UI thread or not. Defaults to false.
		/// </summary>
		public bool NotifyOnUIThread { get; set; }

		/// <summary>
		/// Raises the Changed event if it has a listener.
		/// </summary>
		private void NotifyValueChanged()
		{
			try
			{
				// Off the UI thread the whole notify is posted back and runs again there, so the
				// event is raised only on the UI thread.
				if (NotifyOnUIThread && !XObject.OnUIThread)
					XObject.PostToUIThread(NotifyValueChanged);
				else
					Changed?.Invoke();
			}
			catch (Exception ex)
			{
				XLog.Error(ex);
			}
		}

	}
}

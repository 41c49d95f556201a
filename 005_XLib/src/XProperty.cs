namespace XLib
{
	/// <summary>
	/// XProperty is a helper object for helping you cache the names of properties in an XObject. This is
	/// required as XObjects can setup and manipulate runtime properties via reflection.
	///
	/// Example:
	///
	/// XLib.XProperty EnabledProp = new XProperty("Enabled");
	///
	/// And then, ina XView-derived object:
	///
	///		public bool Enabled { get { return EnabledProp.Get(this); } set { EnabledProp.Set(this, value); } }
	///
	/// </summary>
	public class XProperty<TType>
	{
		/// <summary>
		/// Stores the name of the XLib property we are connecting a C# property with.
		/// </summary>
		private string _name;

		/// <summary>
		/// Stores the default value (if any).
		/// </summary>
		private TType _defaultValue;

		/// <summary>
		/// Creates a new XLigProperty instance.
		/// </summary>
		/// <param name="name">Name of XProperty from XObject.</param>
		public XProperty(string name)
		{
			_name = name;
		}

		/// <summary>
		/// Creates a new XProperty instance.
		/// </summary>
		/// <param name="name">Name of XProperty from XObject.</param>
		/// <param name="defaultValue">The default value (if XProperty is not found.)</param>
		public XProperty(string name, TType defaultValue)
		{
			_name = name;
			_defaultValue = defaultValue;
		}

		/// <summary>
		/// Gets a value for the given XObject (if set).
		/// </summary>
		/// <returns>The value (or default).</returns>
		public TType Get(XObject xobject)
		{
			// The default is passed to GetProperty so a missing property yields it; a stored null
			// also maps back to the default here.
			var value = xobject.GetProperty<TType>(_name, _defaultValue);
			return (value == null) ? _defaultValue : (TType)value;
		}

		/// <summary>
		/// Gets a value for the given XObject.
		/// </summary>
		/// <returns>The value (maybe null).</returns>
		public TType Get(XObject xobject, TType otherwise)
		{
			var value = xobject.GetProperty<TType>(_name, otherwise);
			return (value == null) ? otherwise : (TType)value;
		}

		/// <summary>
		/// Sets a value for the given XObject.
		/// </summary>
		public bool Set(XObject xobject, TType value)
		{
			// Returns whatever the object's SetProperty reports, which for the property store
			// means whether the value changed.
			return xobject.SetProperty(_name, value);
		}
	}
}

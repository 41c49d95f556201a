using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;

namespace XLib
{
    /// <summary>
    /// Dynamic extendable object that can be used to encapsulate data in an application
    /// </summary>
    [DynamicallyAccessedMembers(
        DynamicallyAccessedMemberTypes.PublicParameterlessConstructor |
        DynamicallyAccessedMemberTypes.PublicProperties |
        DynamicallyAccessedMemberTypes.NonPublicProperties)]
    public class XObject
    {
        private static int _lastObjectId = 0;

        private static char objectPathSeparator = '.';
        /// <summary>
        /// Separates entries in the saved name and type lists. Changing it between a save and the
        /// matching restore makes the stored lists split wrongly.
        /// </summary>
        public static char PropertyNameSeparator = '|';
        private static List<string> _unsupportedTypes = new List<string>();
        /// <summary>
        /// Both dimensions pass IsUnconstrained: 0x60000000 - 3 is 1,610,612,733, above the
        /// threshold 0x40000000 - 1, which is 1,073,741,823.
        /// </summary>
        public static readonly Size UnconstrainedSize = new Size(
            0x60000000 - 3,
            0x60000000 - 3);

        /// <summary>
        /// Create a new objectId for this object
        /// </summary>
        /// <returns></returns>
        static int NewObjectId()
        {
            // Interlocked keeps ids unique when objects are created on several threads. The first
            // object gets 1.
            return Interlocked.Increment(ref _lastObjectId);
        }
        /// <summary>
        /// The properties of this object
        /// </summary>
        private XObjectProperties? _properties;

        /// <summary>
        /// The inter-object bindings of this object
        /// </summary>
        private XObjectBindings? _bindings;

        /// <summary>
        /// Property names that should not be saved
        /// </summary>
        private List<string>? _dontSavePropertyNames;

        bool _restoringProperties = false;

        [Conditional("DEBUG")]
        protected void DebugDontCheckTypeHasNamedProperty()
        {
        }

        /// <summary>
        /// Property changed event handling
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// UI Synchronization context
        /// </summary>
        private static SynchronizationContext? _uiSynchronizationContext;

        /// <summary>
        /// Create a new object and assign a unique object ID
        /// </summary>
        public XObject()
        {
            ObjectId = NewObjectId();
        }

        /// <summary>
        /// Create a new instance of this object from an existing instance (copies all properties)
        /// </summary>
        /// <param name="a">The other object's properties are copied into this one</param>
        public XObject(XObject? a)
        {
            // ObjectId stays unique per instance. Only property values are copied. Bindings,
            // PropertyChanged subscribers and the other object's don't-save list are not carried
            // over.
            ObjectId = NewObjectId(); //note that ObjectId is NOT copied because that's the point
            if (a != null)
            {
                if (a._properties != null)
                {
                    // A separate store is made, so later sets on either object do not go into the
                    // other's store.
                    _properties = new XObjectProperties();
                    _properties.CopyFrom(a._properties);
                }
            }
        }

        /// <summary>
        /// Globally unique ID for this object, assigned at creation time.  Note that objects created by a cloning operation
        /// (such as the XObject copy constructor) will NOT get the same ObjectID as the one cloned.
        /// </summary>
        [XmlIgnore]
        public int ObjectId { get; private set; }

        /// <summary>
        /// Get the C# class name for this object
        /// </summary>
        public string ClassName => GetType().Name;

        /// <summary>
        /// Get the C# fully qualfiied class name for this object
        /// </summary>
        public string FullClassName => GetType().FullName!;

        /// <summary>
        /// Name of the object. Defaults to #{ObjectId}.
        /// </summary>
        [XmlIgnore]
        public virtual string Name
        {
            // The "#<ObjectId>" default is returned without being stored. An unnamed object
            // therefore has no Name property, and none is saved.
            get => GetString("#" + ObjectId.ToString(), nameof(Name));
            // Set takes "Name" from CallerMemberName, so the stored key matches the key the getter
            // reads.
            set => Set(value);
        }

        public override string ToString()
        {
            return "[" + GetType().Name + " (" + Name + ")]";
        }

        /// <summary>
        /// Indexer accessor for properties.  Gets a property value or sets it if the property does
        /// not exist.
        /// </summary>
        /// <param name="propertyName">The name of the property to get or set</param>
        /// <returns>The property value (or null if the property doesn't exist)</returns>
        public object? this[string propertyName]
        {
            get => GetProperty(propertyName);
            set => SetProperty(propertyName, value);
        }

        /// <summary>
        /// True if this object has any properties defined.
        /// </summary>
        public bool HasProperties => _properties?.IsEmpty == false;

        /// <summary>
        /// Check by name to see if a property has been set on this object.
        /// </summary>
        /// <param name="propertyName">The name of the property to check for</param>
        /// <returns>True if the property exists on this obejct, false otherwise.</returns>
        public bool HasProperty(string propertyName)
        {
            // When the assert fails, the property is reported as absent instead of an exception
            // being thrown.
            if (!XLog.AssertArgumentNotNull(propertyName, nameof(propertyName), nameof(HasProperty)))
            {
                return false;
            }

            return _properties?.HasProperty(propertyName) ?? false;
        }

        /// <summary>
        /// Get the number of properties defined on this object
        /// </summary>
        public int PropertyCount => _properties?.Count ?? 0;

        /// <summary>
        /// Get the list of property names defined on this object
        /// </summary>
        public List<string> PropertyNames => _properties?.PropertyNames ?? new List<string>();

        /// <summary>
        /// Return alphabetically sorted property names (cached)
        /// </summary>
        public List<string> PropertyNamesSorted => _properties?.PropertyNamesSorted ?? new List<string>();

        /// <summary>
        /// Clear all properties on this object
        /// </summary>
        public void ClearProperties()
        {
            // Removes every value without raising change notifications.
            _properties?.Clear();
        }

        /// <summary>
        /// Remove a property from this object
        /// </summary>
        /// <param name="propertyName">The name of the property to remove</param>
        public void RemoveProperty(string propertyName)
        {
            if (!XLog.AssertArgumentNotNull(propertyName, nameof(propertyName), nameof(RemoveProperty)))
            {
                return;
            }

            _properties?.RemoveProperty(propertyName);
        }

        /// <summary>
        /// Copy all properties from another XObject
        /// </summary>
        /// <param name="otherObject">The othe XObject to copy properties from</param>
        /// <param name="raiseChangeNotifications">True (default) to raise notifications for each changed property, false to disable</param>
        /// <returns></returns>
        public bool CopyPropertiesFrom(XObject otherObject, bool raiseChangeNotifications = true)
        {
            if (!XLog.AssertArgumentNotNull(otherObject, nameof(otherObject), nameof(CopyPropertiesFrom)))
            {
                return false;
            }

            bool anythingChanged = false;

            // Properties that exist here but not on otherObject are kept. A failure on one
            // property is logged and the copy continues. The result is true if at least one value
            // changed.
            List<string>? otherPropertyNames = otherObject._properties?.PropertyNames;
            if (otherPropertyNames != null)
            {
                foreach (string propertyName in otherPropertyNames)
                {
                    try
                    {
                        bool changed;
                        if (raiseChangeNotifications)
                        {
                            changed = SetProperty(propertyName, otherObject.GetProperty(propertyName));
                        }
                        else
                        {
                            changed = SetPropertyWithoutNotify(propertyName, otherObject.GetProperty(propertyName));
                        }
                        if (changed)
                        {
                            anythingChanged = true;
                        }
                    }
                    catch(Exception propException)
                    {
                        XLog.Error(propException);
                    }
                }
            }

            return anythingChanged;
        }

        public void ReplaceProperties(XObject otherObject, bool raiseChangeNotifications = true)
        {
            // Clearing raises no notifications for the removed names. Only the values copied
            // afterwards notify.
            ClearProperties();
            CopyPropertiesFrom(otherObject, raiseChangeNotifications);
        }

        /// <summary>
        /// Set the value of a named property on this object.  For general purpose extendable properties.  For strongly typed properties
        /// just define the property (backed by the object's member variables)
        /// </summary>
        /// <param name="propertyName">The name of the propery</param>
        /// <param name="propertyValue">The new value of the property</param>
        /// <returns>True if the value changed due to this call, false if it has the same value as before.</returns>
        public bool SetProperty(string propertyName, object? propertyValue)
        {
            // The store is created on first write, so objects with no properties allocate nothing.
            // Listeners are notified only when the store reports a change, so setting an equal
            // value is silent.
            if (_properties == null)
            {
                _properties = new XObjectProperties();
            }
            bool changed = _properties.SetProperty(propertyName, propertyValue);
            if (changed)
            {
                OnPropertyChanged(propertyName);
            }
            return changed;
        }

        /// <summary>
        /// Set the value of a named property on this object but do not notify of any changes
        /// </summary>
        /// <param name="propertyName">The name of the propery</param>
        /// <param name="propertyValue">The new value of the property</param>
        /// <returns>True if the value changed due to this call, false if it has the same value as before.</returns>
        public bool SetPropertyWithoutNotify(string propertyName, object? propertyValue)
        {
            if (_properties == null)
            {
                _properties = new XObjectProperties();
            }
            // Same store update as SetProperty, but no listener or binding sees the change.
            return _properties.SetProperty(propertyName, propertyValue);
        }

        /// <summary>
        /// Notify listeners that the specified property has changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed</param>
        public void NotifyPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Special "setter" helper method to set the value of a bindable property from within
        /// the class.  Assigning to the property from external code is not allowed since the C#
        /// language doesn't have a notion of bindable properties
        /// </summary>
        /// <param name="value">The new value of the property</param>
        /// <param name="__propertyName">The caller's calling method name.  This is populated by the runtime.</param>
        /// <returns></returns>
        protected bool Set(object? value, [CallerMemberName] string __propertyName = null!)
        {
            // The key comes from CallerMemberName. Called from a property setter, it stores under
            // that property's name; called from a method, it stores under the method's name.
            return SetProperty(__propertyName, value);
        }

        /// <summary>
        /// Special "getter" helper method to get the value of a typed property
        /// </summary>
        /// <typeparam name="T">The type of the property</typeparam>
        /// <param name="defaultValue">The default value the property will take on</param>
        /// <param name="__propertyName">The caller's calling method name.  This is populated by the runtime.</param>
        /// <returns>The value of the property (or default if not set)</returns>
        protected T? Get<T>(T? defaultValue = default, [CallerMemberName] string __propertyName = null!)
        {
            // An unset property returns defaultValue without storing it, so HasProperty stays
            // false and the default is never saved.
            if (_properties != null)
            {
                return _properties.GetProperty(__propertyName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Special "getter" helper method to get the value of a boolean property
        /// </summary>
        /// <param name="defaultValue">The default value</param>
        /// <param name="__propertyName">The caller's calling method name.  This is populated by the runtime.</param>
        /// <returns>The value of the property (or default if not set)</returns>
        protected bool GetBool(bool defaultValue = false, [CallerMemberName] string __propertyName = null!)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(__propertyName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Special "getter" helper method to get the value of an int property
        /// </summary>
        /// <param name="defaultValue">The default value</param>
        /// <param name="__propertyName">The caller's calling method name.  This is populated by the runtime.</param>
        /// <returns>The value of the property (or default if not set)</returns>
        protected int GetInt(int defaultValue = 0, [CallerMemberName] string __propertyName = null!)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(__propertyName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Special "getter" helper method to get the value of a long int property
        /// </summary>
        /// <param name="defaultValue">The default value</param>
        /// <param name="__propertyName">The caller's calling method name.  This is populated by the runtime.</param>
        /// <returns>The value of the property (or default if not set)</returns>
        protected long GetLong(long defaultValue = 0, [CallerMemberName] string __propertyName = null!)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(__propertyName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Special "getter" helper method to get the value of a float property
        /// </summary>
        /// <param name="defaultValue">The default value</param>
        /// <param name="__propertyName">The caller's calling method name.  This is populated by the runtime.</param>
        /// <returns>The value of the property (or default if not set)</returns>
        protected float GetFloat(float defaultValue = 0f, [CallerMemberName] string __propertyName = null!)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(__propertyName, defaultValue);
            }
            return defaultValue;
        }

        protected string GetString(string defaultValue = "", [CallerMemberName] string __propertyName = null!)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(__propertyName, defaultValue)!;
            }
            return defaultValue;
        }

        /// <summary>
        /// Get the value of a property by name
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyName"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public T? GetProperty<T>(string propertyName, T? defaultValue = default)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(propertyName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Generic property getter
        /// </summary>
        /// <param name="propertyName">Name of the property to fetch</param>
        /// <returns>The property, or null if it does not exist on this object.</returns>
        public object? GetProperty(string propertyName)
        {
            if (_properties != null)
            {
                return _properties.GetProperty<object>(propertyName);
            }
            return null;
        }

        /// <summary>
        /// Get a bool property
        /// </summary>
        /// <param name="propertyName">Name of the property to fetch</param>
        /// <param name="defaultValue">Value to use if the property is unknown</param>
        /// <returns>The property, or the default value if it does not exist on this object</returns>
        public bool BoolProperty(string propertyName, bool defaultValue = false)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(propertyName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Get an int property
        /// </summary>
        /// <param name="propertyName">Name of the property to fetch</param>
        /// <param name="defaultValue">Value to use if the property is unknown</param>
        /// <returns>The property, or the default value if it does not exist on this object</returns>
        public int IntProperty(string propertyName, int defaultValue = 0)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(propertyName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Get an long property
        /// </summary>
        /// <param name="propertyName">Name of the property to fetch</param>
        /// <param name="defaultValue">Value to use if the property is unknown</param>
        /// <returns>The property, or the default value if it does not exist on this object</returns>
        public long LongProperty(string propertyName, long defaultValue = 0)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(propertyName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Get a float property
        /// </summary>
        /// <param name="propertyName">Name of the property to fetch</param>
        /// <param name="defaultValue">Value to use if the property is unknown</param>
        /// <returns>The property, or the default value if it does not exist on this object</returns>
        public float FloatProperty(string propertyName, float defaultValue = 0)
        {
            if (_properties != null)
            {
                return _properties.GetProperty(propertyName, defaultValue);
            }
            return defaultValue;
        }

        /// <summary>
        /// Get an string property
        /// </summary>
        /// <param name="propertyName">Name of the property to fetch</param>
        /// <param name="defaultValue">Value to use if the property is unknown</param>
        /// <returns>The property, or the default value if it does not exist on this object</returns>
        public string StringProperty(string propertyName, string defaultValue = "")
        {
            if (_properties != null)
            {
                return _properties.GetProperty(propertyName, defaultValue)!;
            }
            return defaultValue;
        }

        /// <summary>
        /// Try to get a property by name
        /// </summary>
        /// <typeparam name="T">The generic type of the property</typeparam>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="result">The propery value, or default(T) if property is not defined</param>
        /// <returns>True if the property exists (and result contains valid data), otherwise false</returns>
        public bool TryGetProperty<T>(string propertyName, out T result)
        {
            // No conversion is attempted. A value stored as long and read with T = int returns
            // false. A stored null also returns false, because null fails the type test.
            if (_properties == null || !_properties.HasProperty(propertyName))
            {
                result = default!;
                return false;
            }
            var value = _properties.GetProperty<object>(propertyName);
            if (value is T t)
            {
                result = t;
                return true;
            }
            else
            {
                result = default!;
                return false;
            }
        }

        public bool TryGet(string propertyName, out bool result)
        {
            return TryGetProperty(propertyName, out result);
        }

        public bool TryGet(string propertyName, out int result)
        {
            return TryGetProperty(propertyName, out result);
        }

        public bool TryGet(string propertyName, out long result)
        {
            return TryGetProperty(propertyName, out result);
        }

        public bool TryGet(string propertyName, out float result)
        {
            return TryGetProperty(propertyName, out result);
        }

        public bool TryGet(string propertyName, out string result)
        {
            return TryGetProperty(propertyName, out result);
        }

        /// <summary>
        /// Get the value of a named property as a string.  If the property is an object this uses
        /// standard object ToString() method
        /// </summary>
        /// <param name="propertyName">The name of the property to examine</param>
        /// <param name="defaultValue">The value to return if the property does not exist</param>
        /// <returns>The property value as a string</returns>
        public string? PropertyAsString(string propertyName, string defaultValue = "")
        {
            if (!HasProperty(propertyName))
            {
                return defaultValue;
            }
            // A property that exists with a null value gives null, not defaultValue.
            return GetProperty(propertyName)?.ToString();
        }

        /// <summary>
        /// Print out all of the properties of this object to the application's log
        /// </summary>
        [Conditional("DEBUG")]
        public void DebugWriteProperties()
        {
            DebugWritePropertiesCat("");
        }

        /// <summary>
        /// Print out all of the properties of this object to the application's log using 
        /// a debug category name.  This only outputs the properties if the specified category
        /// name matches the enabled debug categories
        /// </summary>
        /// <param name="category">The category name of this logging call</param>
        [Conditional("DEBUG")]
        [Conditional("DEBUGCAT")]
        public void DebugWritePropertiesCat(string category)
        {
        }

        /// <summary>
        /// Should property change notifications be delivered on the main UI thread with this object.
        /// 
        /// This is a hack to be able to use ObservableCollection data sources without having to fully
        /// insulate them.  If you are updating your model objects on a background thread you may set
        /// this property above such an object and property change notifications will be delivered on 
        /// the UI thread.  This allows internal (background) operations on the object with updates sent
        /// to the UI thread rather than continuously switching every time a value gets set.
        /// </summary>
        protected virtual bool NotifyPropertyChangesOnUIThread => false;
        
        /// <summary>
        /// Send a property change notification
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // When the subclass asks for UI-thread delivery and this is not the UI thread, the
            // notification is re-posted to run this method there. Delivery is then asynchronous:
            // the setter has already returned when listeners run.
            if (NotifyPropertyChangesOnUIThread && !OnUIThread)
            {
                PostToUIThread(() => OnPropertyChanged(propertyName));
                return;
            }
            // A throwing handler stops the remaining handlers in the invocation list. The
            // exception is logged and not passed back to the setter.
            try
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                PropertyChanged?.Invoke(this, args);
            }
            catch(Exception e)
            {
                XLog.Error(e, $"Error notifying property '{propertyName}' changed");
            }
        }

        /// <summary>
        /// Bind the value from a specified property of another XObject to this one
        /// </summary>
        /// <param name="thisPropertyName">The name of the property on this object that will be synchronized</param>
        /// <param name="sourceObject">The source object to copy property value changes from</param>
        /// <param name="sourcePropertyName">The name of the property on the source object that will be synchronized</param>
        public void BindToSource(string thisPropertyName, XObject sourceObject, string sourcePropertyName)
        {
            // This overload reaches the two-way Bind with a null converter, so changes on this
            // object also flow back to the source, unlike in BindOneWayToSource.
            Bind(sourceObject, sourcePropertyName, this, thisPropertyName);
        }

        /// <summary>
        /// Bind the value from a specified property of another XObject to this one (one way from source to target)
        /// </summary>
        /// <param name="thisPropertyName">The name of the property on this object that will be synchronized</param>
        /// <param name="sourceObject">The source object to copy property value changes from</param>
        /// <param name="sourcePropertyName">The name of the property on the source object that will be synchronized</param>
        public void BindOneWayToSource(string thisPropertyName, XObject sourceObject, string sourcePropertyName)
        {
            Bind(sourceObject, sourcePropertyName, this, thisPropertyName, XObjectBindingType.OneWayToTarget);
        }

        /// <summary>
        /// Bind the value from a specified property of another XObject to this one using a converter function
        /// </summary>
        /// <param name="thisPropertyName">The name of the property on this object that will be synchronized</param>
        /// <param name="sourceObject">The source object to copy property value changes from</param>
        /// <param name="sourcePropertyName">The name of the property on the source object that will be synchronized</param>
        /// <param name="converter">A converter function to convert the target value to the type of source value.  Note that this should
        /// convert from object to object but that effectively means it should convert the value of the source property to type whatever this object
        /// is expecting for its property value type.</param>
        public void BindToSource(string thisPropertyName, XObject sourceObject, string sourcePropertyName, Func<object?,object?> converter)
        {
            // Despite the shared name, this binding is one-way. Values flow only from the source
            // into this object, passed through the converter.
            Bind(sourceObject, sourcePropertyName, this, thisPropertyName, XObjectBindingType.OneWayToTarget, converter);
        }

        /// <summary>
        /// Bind the value from the specified property of an object to this object
        /// </summary>
        /// <param name="thisPropertyName">The name of the property on this object that will be synchronized</param>
        /// <param name="targetObject">The target object whose value will be assigned from this object</param>
        /// <param name="targetPropertyName">The name of the property on the target object that will be synchronized</param>
        public void BindToTarget(string thisPropertyName, XObject targetObject, string targetPropertyName)
        {
            Bind(this, thisPropertyName, targetObject, targetPropertyName);
        }

        /// <summary>
        /// Bind two properties using the specified binding type (from another object to another object)
        /// </summary>
        /// <param name="sourceObject">The source object to bind from</param>
        /// <param name="sourcePropertyName">The name of the property on the source object that will be synchronized</param>
        /// <param name="targetObject">The target object to bind values to.</param>
        /// <param name="targetPropertyName">The name of the property on the target object that will be synchronized</param>
        public void Bind(XObject sourceObject, string sourcePropertyName, XObject targetObject, string targetPropertyName, XObjectBindingType bindingType, Func<object?, object?>? converter = null)
        {
            // The binding is recorded in this object's binding set even when neither sourceObject
            // nor targetObject is this object, so only this object's Unbind calls reach it.
            if (_bindings == null)
            {
                _bindings = new XObjectBindings();
            }
            _bindings.Bind(sourceObject, sourcePropertyName, targetObject, targetPropertyName, bindingType, converter);
        }

        /// <summary>
        /// Bind two property (two way) (from another object to another object)
        /// </summary>
        /// <param name="sourceObject">The source object to bind from</param>
        /// <param name="sourcePropertyName">The name of the property on the source object that will be synchronized</param>
        /// <param name="targetObject">The target object to bind values to.</param>
        /// <param name="targetPropertyName">The name of the property on the target object that will be synchronized</param>
        public void Bind(XObject sourceObject, string sourcePropertyName, XObject targetObject, string targetPropertyName, Func<object?, object?>? converter = null)
        {
            if (_bindings == null)
            {
                _bindings = new XObjectBindings();
            }
            _bindings.Bind(sourceObject, sourcePropertyName, targetObject, targetPropertyName, XObjectBindingType.TwoWay, converter);
        }

        /// <summary>
        /// Bind two property (two way) (from this object to another)
        /// </summary>
        /// <param name="sourcePropertyName">The name of the property on the source object that will be synchronized</param>
        /// <param name="targetObject">The target object to bind values to.</param>
        /// <param name="targetPropertyName">The name of the property on the target object that will be synchronized</param>
        public void Bind(string sourcePropertyName, XObject targetObject, string targetPropertyName)
        {
            if (_bindings == null)
            {
                _bindings = new XObjectBindings();
            }
            _bindings.Bind(this, sourcePropertyName, targetObject, targetPropertyName, XObjectBindingType.TwoWay, null);
        }

        /// <summary>
        /// Bind an action to execute when a property on this object changes
        /// </summary>
        /// <param name="sourcePropertyName">The name of the property to bind to</param>
        /// <param name="action">The action (method) to execute when that property changes</param>
        public void Bind(string sourcePropertyName, Action action)
        {
            Bind(this, sourcePropertyName, action);
        }

        public void Bind(XObject sourceObject, string sourcePropertyName, Action action)
        {
            if (_bindings == null)
            {
                _bindings = new XObjectBindings();
            }
            // The action is not run at bind time. Later changes run it on the UI thread. A null
            // action is tolerated and does nothing.
            _bindings.Bind(sourceObject, sourcePropertyName, (XObject o, string s) => action?.Invoke(), runOnceImmediately: false, runActionOnUIThread: true);
        }
        public void BindAndRunNow(string sourcePropertyName, Action action)
        {
            BindAndRunNow(this, sourcePropertyName, action);
        }

        public void BindAndRunNow(XObject sourceObject, string sourcePropertyName, Action action)
        {
            if (_bindings == null)
            {
                _bindings = new XObjectBindings();
            }
            // Same as Bind with an action, except that the action also runs once right away.
            _bindings.Bind(sourceObject, sourcePropertyName, (XObject o, string s) => action?.Invoke(), runOnceImmediately: true, runActionOnUIThread: true);
        }

        /// <summary>
        /// Bind a property action to a local action method but do so such that the action will be executed on a background
        /// thread when the property changes.  Use this sparingly and note that you must use common thread safety precautions since
        /// you do not have control over what thread it will be executed on.
        /// </summary>
        /// <param name="sourcePropertyName">The name of the property to bind to</param>
        /// <param name="action">The action (method) to execute when that property changes</param>
        public void BindBackgroundThread(string sourcePropertyName, Action action)
        {
            BindBackgroundThread(this, sourcePropertyName, action);
        }

        public void BindBackgroundThread(XObject sourceObject, string sourcePropertyName, Action action)
        {
            if (_bindings == null)
            {
                _bindings = new XObjectBindings();
            }
            // The positional flags are activateImmediately = false and raiseEventsOnUIThread =
            // false. The action is not run at bind time and is not marshalled to the UI thread.
            _bindings.Bind(sourceObject, sourcePropertyName, (XObject s, string e) => action?.Invoke(), false, false);
        }

        /// <summary>
        /// Remove all bindings that will send changes to this object and remove all bindings that 
        /// send changes to other objects from this one.
        /// </summary>
        public void UnbindAll()
        {
            _bindings?.UnbindAll();
        }

        /// <summary>
        /// Remove all bindings that will send updates to this object from the specified source object
        /// </summary>
        /// <param name="sourceObject">The source object whose bindings should be removed</param>
        /// <param name="sourcePropertyName">The name of the source property that shouldn't be bound.</param>
        public void UnbindFromSource(XObject sourceObject, string? sourcePropertyName = null)
        {
            _bindings?.UnbindFromSource(sourceObject, sourcePropertyName);
        }

        /// <summary>
        /// Remove all bindings from this object to another object
        /// </summary>
        /// <param name="targetObject">The target object whose bindings should be removed from this object</param>
        /// <param name="targetPropertyName">The name of the target proproperty that shouldn't be bound</param>
        public void UnbindFromTarget(XObject targetObject, string? targetPropertyName = null)
        {
            _bindings?.UnbindFromTarget(targetObject, targetPropertyName);
        }

        /// <summary>
        /// Default behavior is to save all properties of an XObject.  This method can be used by a derived class to
        /// disable this behavior for one or more properties.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void DontSaveProperty(string propertyName)
        {
            // The list is created on first use and holds each name once.
            _dontSavePropertyNames ??= new List<string>();
            if (!_dontSavePropertyNames.Contains(propertyName))
            {
                _dontSavePropertyNames.Add(propertyName);
            }
        }

        /// <summary>
        /// Check to see if a property should be saved as part of the overall state of this object
        /// </summary>
        /// <param name="propertyName">The name of the property in question</param>
        /// <returns>True if the property should be saved (the default), false if not</returns>
        public virtual bool CanSaveProperty(string propertyName)
        {
            // Empty names and names starting with "#" are never saved or restored, whatever the
            // don't-save list holds. Restore applies the same check, so an override changes both
            // directions.
            if (string.IsNullOrEmpty(propertyName) || propertyName.StartsWith("#"))
            {
                return false;
            }
            else if (_dontSavePropertyNames != null)
            {
                return !_dontSavePropertyNames.Contains(propertyName);
            }
            return true;
        }

        /// <summary>
        /// Save the state of this object to a key/value store.  This is used to save and restore the state of objects on process
        /// transitions and is implemented on all children of XViewController.
        /// </summary>
        /// <param name="state">The ISettings interface to the key/value state store</param>
        /// <param name="objectPath">The active object path used to reference state for this object.</param>
        public virtual void SaveInstanceState(ISettings state, string objectPath)
        {
            // Saving is refused while a restore runs. SetProperty raises change notifications
            // during restore, and a handler that saves would otherwise write half-restored state
            // back over the store.
            if (_restoringProperties)
            {
                XLog.Error("SaveInstanceState called during RestoreInstanceState");
                return;
            }

            if (_properties == null)
            {
                return;
            }

            // Keys are objectPath + '.' + property name. For objectPath "Main" with an int Count
            // and a string Title, this writes "Main.Count" and "Main.Title", then
            // "Main._PropertyNames" = "Count|Title" and "Main._PropertyTypes" = "int|string".
            // Restore pairs the two lists by position, so each name must be appended in the same
            // branch as its type tag.
            string settingsPath = objectPath + objectPathSeparator;
            string props = "";
            string names = "";

            // Sorted for development sanity
            foreach (string propertyName in _properties.PropertyNamesSorted)
            {
                if (!propertyName.StartsWith("#") && CanSaveProperty(propertyName))
                {
                    var propertyValue = _properties[propertyName];
                    if (propertyValue != null)
                    {
                        if (propertyValue is bool)
                        {
                            props += propertyName + PropertyNameSeparator;
                            names += "bool" + PropertyNameSeparator;

                            state.SetBoolean(settingsPath + propertyName, (bool)propertyValue);
                        }
                        else if (propertyValue is int)
                        {
                            props += propertyName + PropertyNameSeparator;
                            names += "int" + PropertyNameSeparator;

                            state.SetInt(settingsPath + propertyName, (int)propertyValue);
                        }
                        else if (propertyValue is long)
                        {
                            props += propertyName + PropertyNameSeparator;
                            names += "long" + PropertyNameSeparator;

                            state.SetLong(settingsPath + propertyName, (long)propertyValue);
                        }
                        else if (propertyValue is float)
                        {
                            props += propertyName + PropertyNameSeparator;
                            names += "float" + PropertyNameSeparator;

                            state.SetFloat(settingsPath + propertyName, (float)propertyValue);
                        }
                        else if (propertyValue is string)
                        {
                            props += propertyName + PropertyNameSeparator;
                            names += "string" + PropertyNameSeparator;

                            state.SetString(settingsPath + propertyName, (string)propertyValue);
                        }
                        else if (propertyValue is DateTime)
                        {
                            props += propertyName + PropertyNameSeparator;
                            names += "DateTime" + PropertyNameSeparator;

                            // DateTime and Color have no typed setter in the store. DateTime is
                            // written as an ISO string and Color as its ARGB int, and the type tag
                            // tells restore how to read each back.
                            state.SetString(settingsPath + propertyName, ((DateTime)propertyValue).ToIsoDateTime());
                        }
                        else if (propertyValue is Color)
                        {
                            props += propertyName + PropertyNameSeparator;
                            names += "Color" + PropertyNameSeparator;

                            state.SetInt(settingsPath + propertyName, ((Color)propertyValue).ToArgb());
                        }
                        else if (propertyValue is Enum)
                        {
                            props += propertyName + PropertyNameSeparator;
                            names += "Enum" + PropertyNameSeparator;

                            // The enum is stored by its ToString name. Restore parses that name
                            // against the CLR property's type.
                            state.SetString(settingsPath + propertyName, propertyValue.ToString()!);
                        }
                        else if(!(propertyValue is XObject))
                        {
                            if (!_unsupportedTypes.Contains(propertyValue.GetType().Name))
                            {
                                _unsupportedTypes.Add(propertyValue.GetType().Name);
                                XLog.Warning($"Unsupported type in SaveInstanceState: {propertyValue.GetType().Name}  ( {GetType().Name}['{propertyName}'] )");
                            }
                            continue;
                        }
                    }
                }
            }

            // Nothing is written when no property qualified, so a later restore finds an empty
            // name list and leaves the object unchanged. TrimEnd drops the trailing separator, so
            // the split on restore gives no empty last entry.
            if (props.Length > 0)
            {
                state.SetString(settingsPath + "_PropertyNames", props.TrimEnd(PropertyNameSeparator));

                state.SetString(settingsPath + "_PropertyTypes", names.TrimEnd(PropertyNameSeparator));
            }
        }

        public virtual void RestoreInstanceState(ISettings state, string objectPath)
        {
            if (_restoringProperties)
            {
                XLog.Error("Recursive call to RestoreInstanceState detected.");
                return;
            }
            // The flag is cleared in finally, so an exception or early return cannot leave the
            // object refusing every later save and restore.
            _restoringProperties = true;
            try
            {
                string settingsPath = objectPath + objectPathSeparator;
                string propNames = state.GetString(settingsPath + "_PropertyNames", "");
                string propTypes = state.GetString(settingsPath + "_PropertyTypes", "");

                if (propNames.Length == 0)
                {
                    return;
                }

                // Property names must not contain PropertyNameSeparator. A name that does splits
                // into extra entries, and the count check below then rejects the whole restore. A
                // missing types key splits into one empty entry, so it fails that check unless
                // exactly one name was saved; in that case the empty tag matches nothing and the
                // property is left unset.
                string[]? objNames = propNames.Split(PropertyNameSeparator);
                string[]? objTypes = propTypes.Split(PropertyNameSeparator);

                if (!XLog.Assert(objNames != null && objNames.Length > 0, $"({objectPath}) propertyNames.Length > 0", nameof(RestoreInstanceState)))
                {
                    return;
                }
                if (!XLog.Assert(objTypes != null && objTypes.Length == objNames.Length, $"({objectPath}) propertyTypes.Length ({objTypes?.Length}) == propertyNames.Length ({objNames.Length})", nameof(RestoreInstanceState)))
                {
                    return;
                }

                for (int index = 0; index < objNames.Length; index++)
                {
                    string propertyName = objNames[index];
                    // Stored names that CanSaveProperty now rejects are skipped. A later
                    // DontSaveProperty call therefore also stops the old value from being
                    // restored.
                    if (CanSaveProperty(propertyName))
                    {
                        string propertyType = objTypes![index];
                        object? propertyValue = null;
                        try
                        {
                            //leave defaults in place if there is no value
                            if (!state.Contains(settingsPath + propertyName))
                            {
                                continue;
                            }

                            // Type tags must match the ones SaveInstanceState writes. An unknown
                            // tag leaves the value null, so the property keeps its current value.
                            if (propertyType == "bool")
                            {
                                propertyValue = state.GetBoolean(settingsPath + propertyName, false);
                            }
                            else if (propertyType == "int")
                            {
                                propertyValue = state.GetInt(settingsPath + propertyName, 0);
                            }
                            else if (propertyType == "long")
                            {
                                propertyValue = state.GetLong(settingsPath + propertyName, 0);
                            }
                            else if (propertyType == "float")
                            {
                                propertyValue = state.GetFloat(settingsPath + propertyName, 0);
                            }
                            else if (propertyType == "string")
                            {
                                propertyValue = state.GetString(settingsPath + propertyName, "");
                            }
                            else if (propertyType == "DateTime")
                            {
                                propertyValue = XUtils.FromIsoDateTime(state.GetString(settingsPath + propertyName, ""));
                            }
                            else if (propertyType == "Color")
                            {
                                propertyValue = Color.FromArgb(state.GetInt(settingsPath + propertyName, 0));
                            }
                            else if (propertyType.StartsWith("Enum"))
                            {
                                // Enum values are restored only through a public CLR property of
                                // the same name on the runtime type. A dynamic property with no
                                // such member keeps a null value and is left unset. The IsEnum
                                // check throws into the catch below.
                                PropertyInfo? propertyInfo = this.GetType().GetProperty(propertyName);
                                if (propertyInfo != null)
                                {
                                    if (!propertyInfo.PropertyType.IsEnum)
                                    {
                                        throw new ApplicationException($"Property '{propertyName}' was saved as Enum");
                                    }
                                    var strEnum = state.GetString(settingsPath + propertyName, "");
                                    propertyValue = Enum.Parse(propertyInfo.PropertyType, strEnum);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // The stored value is read back as a string only for the log message.
                            // A failure affects this one property, and the loop goes on with the
                            // next.
                            var propValue = state.GetString(settingsPath + propertyName, "");
                            XLog.Error(e, $"Unable to restore '{propertyName}' of type '{propertyType}', value '{propValue}'");
                        }

                        // Restored values go through SetProperty, so listeners and bindings are
                        // notified of every value that differs from the current one.
                        if (propertyValue != null)
                        {
                            SetProperty(propertyName, propertyValue);
                        }
                    }
                }
            }
            finally
            {
                _restoringProperties = false;
            }
        }
        protected void SaveInstanceXObject(ISettings state, string objectPath, string memberName, XObject member)
        {
            // The member's keys nest under objectPath.memberName. For member "Child" under "Main",
            // its Title is stored as "Main.Child.Title". A null member is skipped.
            member?.SaveInstanceState(state, KeyPath(objectPath, memberName));
        }

        protected void RestoreInstanceXObject(ISettings state, string objectPath, string memberName, XObject member)
        {
            member?.RestoreInstanceState(state, KeyPath(objectPath, memberName));
        }

        protected void SaveInstanceStateBoolean(ISettings state, string objectPath, string memberName, bool value)
        {
            state.SetBoolean(KeyPath(objectPath, memberName), value);
        }

        protected bool GetInstanceStateBoolean(ISettings state, string objectPath, string memberName, bool defaultValue)
        {
            return state.GetBoolean(KeyPath(objectPath, memberName), defaultValue);
        }

        protected void SaveInstanceStateInt(ISettings state, string objectPath, string memberName, int value)
        {
            state.SetInt(KeyPath(objectPath, memberName), value);
        }

        protected int GetInstanceStateInt(ISettings state, string objectPath, string memberName, int defaultValue)
        {
            return state.GetInt(KeyPath(objectPath, memberName), defaultValue);
        }

        protected void SaveInstanceStateIntArray(ISettings state, string objectPath, string memberName, int[] array)
        {
            // Null and empty arrays are both stored as "", which reads back as an empty array, not
            // as null.
            if (array == null || array.Length == 0)
            {
                state.SetString(KeyPath(objectPath, memberName), "");
                return;
            }
            StringBuilder str = new StringBuilder();
            str.Append(array[0].ToString());
            for(int i = 1; i < array.Length; i++)
            {
                str.Append(',');
                str.Append(array[i].ToString());
            }
            state.SetString(KeyPath(objectPath, memberName), str.ToString());
        }

        protected int[]? GetInstanceStateIntArray(ISettings state, string objectPath, string memberName, int[]? defaultArray)
        {
            // A missing key is told apart from a stored "" by getting back the null default, and
            // then defaultArray is returned. Entries that fail to parse become 0, so "3,,5" reads
            // as [3, 0, 5].
            var str = state.GetString(KeyPath(objectPath, memberName), null!);
            if (str == null)
            {
                return defaultArray;
            }
            if (str.Length == 0)
            {
                return new int[0];
            }
            var split = str.Split(',');
            var array = new int[split.Length];
            for(int i = 0; i < split.Length; i++)
            {
                int.TryParse(split[i], out array[i]);
            }
            return array;
        }

        protected void SaveInstanceStateLong(ISettings state, string objectPath, string memberName, long value)
        {
            state.SetLong(KeyPath(objectPath, memberName), value);
        }

        protected long GetInstanceStateLong(ISettings state, string objectPath, string memberName, long defaultValue)
        {
            return state.GetLong(KeyPath(objectPath, memberName), defaultValue);
        }

        protected void SaveInstanceStateFloat(ISettings state, string objectPath, string memberName, float value)
        {
            state.SetFloat(KeyPath(objectPath, memberName), value);
        }

        protected float GetInstanceStateFloat(ISettings state, string objectPath, string memberName, float defaultValue)
        {
            return state.GetFloat(KeyPath(objectPath, memberName), defaultValue);
        }

        protected void SaveInstanceStateString(ISettings state, string objectPath, string memberName, string value)
        {
            state.SetString(KeyPath(objectPath, memberName), value);
        }

        protected string GetInstanceStateString(ISettings state, string objectPath, string memberName, string defaultValue)
        {
            return state.GetString(KeyPath(objectPath, memberName), defaultValue);
        }

        public static string KeyPath(string objectPath, string childName)
        {
            // KeyPath("Main", "Child") gives "Main.Child".
            return objectPath + objectPathSeparator + childName;
        }

        internal static void SetUISynchronizationContext(SynchronizationContext uiSynchronizationContext)
        {
            // Until this is called, the UI helpers run actions inline (PostIfNotOnUIThread returns
            // false) instead of posting.
            _uiSynchronizationContext = uiSynchronizationContext;
        }

        /// <summary>
        /// Check if currently running on the UI thread
        /// </summary>
        public static bool OnUIThread => _uiSynchronizationContext == null || SynchronizationContext.Current != null;

        /// <summary>
        /// Invoke the specified action on the UI thread using a synchronization context
        /// </summary>
        /// <param name="action">The method to call</param>
        public static void PostToUIThread(Action action)
        {
            if (!XLog.AssertNotNull(action, nameof(action), nameof(PostToUIThread)))
            {
                return;
            }
            // Until a context is set, this logs through the assert and runs the action inline.
            if (!XLog.AssertNotNull(_uiSynchronizationContext, "_uiSynchronizationContext (required for posting actions to UI thread", nameof(PostToUIThread)))
            {
                // For unit testing purposes, run the action if there is no ui-sync context available
                //
                action();
                return;
            }

            // Posting happens even when the caller is already on the UI thread, so the action
            // never runs inside the caller.
            _uiSynchronizationContext.Post(s => action(), null);
        }

        public static void PostToUIThreadDelayed(Action action, int delayMilliseconds)
        {
            // A pool thread is blocked for the whole delay before the action is posted. The call
            // itself returns at once.
            PostToBackgroundThread(() =>
            {
                Task.Delay(delayMilliseconds).Wait();
                PostToUIThread(action);
            });
        }

        /// <summary>
        /// Invoke the specified action on the UI thread if not already running on the UI thread
        /// </summary>
        /// <param name="action">The method to call</param>
        public static bool PostIfNotOnUIThread(Action action)
        {
            if (!XLog.AssertNotNull(action, nameof(action), nameof(PostIfNotOnUIThread)))
            {
                return false;
            }
            // Returns true only when the action was queued. On false nothing was scheduled, and
            // the caller must run the action itself.
            if (!OnUIThread && _uiSynchronizationContext != null)
            {
                _uiSynchronizationContext.Post(s => action(), null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Invoke the specified action on the UI thread using a synchronization context.  If the synchronization context
        /// has not been initialized then the specified action is run inline
        /// </summary>
        /// <param name="action">The method to call</param>
        public static void RunOnUIThread(Action action)
        {
            if (!XLog.AssertNotNull(action, nameof(action), nameof(RunOnUIThread)))
            {
                return;
            }
            // Runs inline when already on the UI thread or when no context is set. Otherwise it
            // posts and returns before the action runs.
            if (OnUIThread || _uiSynchronizationContext == null)
            {
                action();
                return;
            }

            _uiSynchronizationContext.Post(s => action(), null);
        }

        /// <summary>
        /// A call with only the action binds to the overload above, not this one. With
        /// waitForActionToFinish false this always posts, even from the UI thread, so the action
        /// runs later.
        /// </summary>
        public static void RunOnUIThread(Action action, bool waitForActionToFinish = false)
        {
            if (waitForActionToFinish)
            {
                RunOnUIThreadAndWait(action);
            }
            else
            {
                PostToUIThread(action);
            }
        }

        /// <summary>
        /// Invoke the specified action on the UI thread using a synchronization context and wait for
        /// it to finish.
        /// </summary>
        /// <param name="action">The method to call</param>
        public static void RunOnUIThreadAndWait(Action action)
        {
            if (!XLog.AssertNotNull(action, nameof(action), nameof(RunOnUIThreadAndWait)))
            {
                return;
            }
            // The inline path also avoids blocking the UI thread while waiting for work queued to
            // itself.
            if (OnUIThread || _uiSynchronizationContext == null)
            {
                action();
                return;
            }

            // The Windows path posts and then blocks on a TaskCompletionSource; Wait rethrows a
            // failure of the action here, wrapped in an AggregateException. Other platforms use
            // Send.
            if (XPlatform.IsWindows)
            {
                TaskCompletionSource<object?> tcs = new TaskCompletionSource<object?>();

                _uiSynchronizationContext.Post(s =>
                {
                    try
                    {
                        action();
                        // Type.Missing only marks completion. The value is never read.
                        tcs.SetResult(Type.Missing);
                    }
                    catch (Exception e)
                    {
                        tcs.SetException(e);
                    }
                }, null);
                tcs.Task.Wait();
            }
            else
            {
                _uiSynchronizationContext.Send(s => action(), null);
            }
        }

        /// <summary>
        /// Run an async action on the UI thread.
        /// </summary>
        /// <param name="func">An async method that returns no value</param>
        public static async Task RunOnUIThreadAsync(Func<Task> func)
        {
            if (!XLog.AssertNotNull(func, nameof(func), nameof(RunOnUIThreadAsync)))
            {
                return;
            }
            await RunOnUIThreadAsync(async () =>
            {
                await func.Invoke();
                // The non-generic form reuses the generic one. The bool result is discarded.
                return false; //unused return value
            });
        }

        /// <summary>
        /// Run an async action on the UI thread
        /// </summary>
        /// <typeparam name="T">Return type of the async method</typeparam>
        /// <param name="func">A function that that will be executed on the UI thread and must return an object</param>
        /// <returns></returns>
        public static async Task<T?> RunOnUIThreadAsync<T>(Func<Task<T>> func)
        {
            if (!XLog.AssertNotNull(func, nameof(func), nameof(RunOnUIThreadAsync)))
            {
                return default;
            }
            if (OnUIThread || _uiSynchronizationContext == null)
            {
                // Already on UI thread, execute directly
                return await func();
            }

            // Create a TaskCompletionSource to handle the returned task
            //
            var tcs = new TaskCompletionSource<T>();

            // Post the function execution to the UI thread
            //
            _uiSynchronizationContext.Post(async _ =>
            {
                try
                {
                    T result = await func();
                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }, null);

            // Wait for the task to complete and return the result
            return await tcs.Task;
        }

        /// <summary>
        /// Run an action on the UI thread.
        /// </summary>
        /// <param name="action">The action</param>
        public static async Task RunOnUIThreadAsync(Action action)
        {
            if (!XLog.AssertNotNull(action, nameof(action), nameof(RunOnUIThreadAsync)))
            {
                return;
            }
            // if no sync context is setup (ie unit testing) or already on the UI thread then
            // just call method
            //
            if (OnUIThread || _uiSynchronizationContext == null)
            {
                // execute the method directly
                //
                action();
            }
            else
            {
                // Awaiting the TaskCompletionSource lets the caller continue after the action
                // finishes without blocking a thread. An exception from the action is rethrown at
                // the await.
                var tcs = new TaskCompletionSource<object?>();

                // start async call
                //
                _uiSynchronizationContext.Post(s =>
                {
                    try
                    {
                        action();
                        tcs.SetResult(Type.Missing);
                    }
                    catch (Exception e)
                    {
                        tcs.SetException(e);
                    }

                }, null);
                await tcs.Task;
            }
        }

        /// <summary>
        /// Execute an action (method) on the background task thread using Task.Run()
        /// </summary>
        /// <param name="action">The method to call</param>
        public static void PostToBackgroundThread(Action action)
        {
            // The Task is not returned, so the caller sees no exception from the action.
            Task.Run(action);
        }

        /// <summary>
        /// Execute an action (method) on the background task thread using Task.Run() if not currently executing
        /// on a background thread.
        /// </summary>
        /// <param name="action">The method to call</param>
        public static bool PostIfNotOnBackgroundThread(Action action)
        {
            // Queues the action to the pool only when called from a thread that counts as the UI
            // thread, and returns true in that case. On false nothing is queued.
            if (XObject.OnUIThread)
            {
                Task.Run(action);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Execute an action (method) on the background task thread after a specified timeout.  This method returns
        /// immediately and executes the action after the timeout.
        /// </summary>
        public static void PostToBackgroundThreadDelayed(Action action, int delayMilliseconds)
        {
            // Returns immediately. The action runs in a thread-pool continuation after the delay;
            // an exception it throws stays in that continuation task, which is not returned.
            Task.Delay(delayMilliseconds).ContinueWith(delegate (Task state)
            {
                action?.Invoke();
            });
        }

        /// <summary>
        /// Pause or block the current thread
        /// </summary>
        /// <param name="milliseconds"></param>
        public static void Pause(int milliseconds)
        {
            XUtils.Pause(milliseconds);
        }

        /// <summary>
        /// Pause or block the current thread by asynchronously waiting for the specified number of milliseconds
        /// </summary>
        /// <param name="milliseconds"></param>
        public static async Task PauseAsync(int milliseconds)
        {
            await Task.Delay(milliseconds);
        }

        /// <summary>
        /// Useful for general purpose check for unconstrained sizing
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static bool IsUnconstrained(int size)
        {
            // True for any value above 1,073,741,823, so UnconstrainedSize dimensions count as
            // unconstrained.
            return size > 0x40000000 - 1;
        }

        /// <summary>
        /// Value converter utilty: Use with XView for conversion from model to view and back
        /// </summary>
        /// <param name="obj">The object or null to convert to string</param>
        /// <returns>The object converted to a string or an empty string</returns>
        public static object? ValueToString(object? obj)
        {
            // Null becomes "", so this converter never yields null.
            return obj?.ToString() ?? "";
        }

        /// <summary>
        /// Value converter utility: Use with XView for conversion from model to view and back.
        /// This takes a bool and returnes Yes/No, note that it doesn't work in the other by
        /// intent.  It's a one way converter.
        /// </summary>
        /// <param name="obj">The object or null to convert to Yes/No</param>
        /// <returns>The object converted to a Yes or No</returns>
        public static object? BoolToYesNo(object? obj)
        {
            // Anything that is not a bool, including null, gives an empty string.
            if (obj == null || !(obj is bool))
                return "";
            return ((bool)obj) ? "Yes" : "No";
        }

        /// <summary>
        /// Print a debugging message to the logger.
        /// Use Debug() these only when building the DEBUG variant.
        /// </summary>
        /// <param name="message">The message to print, can use standard interpolated format values $"Text {with} {values}"</param>
        [Conditional("DEBUG")]
        [Conditional("DEBUGCAT")]
        protected void Debug(string message)
        {
        }

        /// <summary>
        /// Print a debugging message to the logger using standard format semantics.
        /// Use Debug() these only when building the DEBUG variant.
        /// </summary>
        /// <param name="format">A messages in standard format parameterization format with {0} {1} placeholders</param>
        [Conditional("DEBUG")]
        [Conditional("DEBUGCAT")]
        protected void Debug(string format, params object[] args)
        {
        }

        /// <summary>
        /// Stop the current thread for a desired amount of time.
        /// Use this call if you are debugging weird timeout issues and need a max of 1s wake-up to clean up.
        /// </summary>
        /// <param name="milliseconds">The number of milliseconds to pause.</param>
        [Conditional("DEBUG")]
        public void DebugPause(int milliseconds = 1000)
        {
            XUtils.Pause(milliseconds);
        }
    }
}

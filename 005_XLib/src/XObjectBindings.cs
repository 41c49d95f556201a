using System;
using System.Collections.Generic;
using System.ComponentModel;
using XLib.Views;

namespace XLib
{
	/// <summary>
	/// Allows binding the properties of one object to another.
	/// </summary>
	public class XObjectBindings
	{
		/// <summary>
		/// Creates a new instance of <see cref="XObjectBindings"/>.
		/// </summary>
		public XObjectBindings()
		{
		}

		/// <summary>
		/// The bindings one to another.
		/// </summary>
		private List<Binding> _bindings = new List<Binding>();
		/// <summary>
		/// Bindings currently pushing a value; the change handlers skip these so a two-way binding
		/// does not echo its own write back and loop.
		/// </summary>
		private List<Binding> _bindingsInProgress = new List<Binding>();
		/// <summary>
		/// Ids of objects already subscribed to PropertyChanged; each object is subscribed once no
		/// matter how many bindings use it.
		/// </summary>
		private List<int> _sourceObjectIds = new List<int>();
		private List<int> _targetObjectIds = new List<int>();

		/// <summary>
		/// Binds properties of two objects so that the property of one object reflects the property of another object and vice versa.
		/// </summary>
		public void Bind(XObject sourceObject, string sourcePropertyName, XObject targetObject, string targetPropertyName, XObjectBindingType bindingType, Func<object, object> converter)
		{
			if (!XLog.AssertNotNull(sourceObject, "sourceObject", "Bind"))
				return;
			if (!XLog.AssertNotNull(sourcePropertyName, "sourcePropertyName", "Bind"))
				return;
			if (!XLog.AssertNotNull(targetObject, "targetObject", "Bind"))
				return;
			if (!XLog.AssertNotNull(targetPropertyName, "targetPropertyName", "Bind"))
				return;

			Binding binding = new Binding(sourceObject, sourcePropertyName, targetObject, targetPropertyName, bindingType, converter);
			lock (_bindings)
			{
				_bindings.Add(binding);
			}

			// Two-way listens on both objects, while each one-way type listens only
			// on the side that drives the change.
			if (bindingType == XObjectBindingType.TwoWay || bindingType == XObjectBindingType.OneWayToTarget)
			{
				if (!_sourceObjectIds.Contains(sourceObject.ObjectId))
				{
					_sourceObjectIds.Add(sourceObject.ObjectId);
					sourceObject.PropertyChanged += sourceObject_PropertyChanged;
				}
			}
			if (bindingType == XObjectBindingType.TwoWay || bindingType == XObjectBindingType.OneWayToSource)
			{
				if (!_targetObjectIds.Contains(targetObject.ObjectId))
				{
					_targetObjectIds.Add(targetObject.ObjectId);
					targetObject.PropertyChanged += targetObject_PropertyChanged;
				}
			}

			// Marked in progress so the initial push into the target does not trigger the reverse
			// update through the target's handler.
			try
			{
				lock (_bindings) _bindingsInProgress.Add(binding);
				binding.SetTargetProperty();
			} catch (Exception e)
			{
				XLog.Error(e);
			}
			finally
			{
				// Removed in finally so a failing push does not leave the binding muted for good.
				lock (_bindings) _bindingsInProgress.Remove(binding);
			}
		}

		/// <summary>
		/// Binds properties of an object to an action.
		/// </summary>
		public void Bind(XObject sourceObject, string sourcePropertyName, Action<XObject, string> action, bool runOnceImmediately, bool runActionOnUIThread)
		{
			if (!XLog.AssertNotNull(sourceObject, "sourceObject", "Bind"))
				return;
			if (!XLog.AssertNotNull(sourcePropertyName, "sourcePropertyName", "Bind"))
				return;
			if (!XLog.AssertNotNull(action, "action", "Bind"))
				return;

			Binding binding = new Binding(sourceObject, sourcePropertyName, action, runActionOnUIThread);
			lock (_bindings)
			{
				_bindings.Add(binding);
			}

			// Action bindings always listen on the source only, since they have no target object.
			if (!_sourceObjectIds.Contains(sourceObject.ObjectId))
			{
				_sourceObjectIds.Add(sourceObject.ObjectId);
				sourceObject.PropertyChanged += sourceObject_PropertyChanged;
			}

			try
			{
				lock (_bindings) _bindingsInProgress.Add(binding);
				// Still marked in progress, so a property set inside the action does not re-enter
				// this same binding.
				if (runOnceImmediately)
					action(sourceObject, sourcePropertyName);
			} catch (Exception e)
			{
				XLog.Error(e);
			}
			finally
			{
				lock (_bindings) _bindingsInProgress.Remove(binding);
			}
		}

		/// <summary>
		/// Removes all bindings.
		/// </summary>
		public void UnbindAll()
		{
			if (!XLog.AssertNotNull(_bindings, "_bindings", "UnbindAll"))
				return;

			lock (_bindings)
			{
				foreach (var binding in _bindings)
				{
					binding.SourceObject.PropertyChanged -= sourceObject_PropertyChanged;
					if (binding.TargetObject != null)
						binding.TargetObject.PropertyChanged -= targetObject_PropertyChanged;
				}
				_bindings.Clear();
				_bindingsInProgress.Clear();
				_sourceObjectIds.Clear();
				_targetObjectIds.Clear();
			}
		}

		/// <summary>
		/// Removes all bindings from the given X object.
		/// </summary>
		public void UnbindFromSource(XObject sourceObject, string sourcePropertyName = null)
		{
			if (!XLog.AssertNotNull(_bindings, "_bindings", "UnbindFromSource"))
				return;

			lock (_bindings)
			{
				for (int n = 0; n < _bindings.Count;)
				{
					Binding binding = _bindings[n];
					if (binding.SourceObject == sourceObject &&
						(sourcePropertyName == null || binding.SourcePropertyName == sourcePropertyName))
					{
						binding.SourceObject.PropertyChanged -= sourceObject_PropertyChanged;
						if (binding.TargetObject != null)
							binding.TargetObject.PropertyChanged -= targetObject_PropertyChanged;
						_bindings.RemoveAt(n);
						// The id is dropped even if other bindings still use this object; the
						// restore step below subscribes again for those.
						_sourceObjectIds.Remove(binding.SourceObject.ObjectId);
						if (binding.TargetObject != null)
							_targetObjectIds.Remove(binding.TargetObject.ObjectId);
					}
					else
						n++;
				}
				// Runs under the lock after removal so objects still referenced by remaining
				// bindings keep exactly one subscription.
				RestoreMissingBindings();
			}
		}

		/// <summary>
		/// Removes all bindings from the given X object.
		/// </summary>
		public void UnbindFromTarget(XObject targetObject, string targetPropertyName = null)
		{
			if (!XLog.AssertNotNull(_bindings, "_bindings", "UnbindFromTarget"))
				return;

			lock (_bindings)
			{
				for (int n = 0; n < _bindings.Count;)
				{
					Binding binding = _bindings[n];
					if (binding.TargetObject == targetObject &&
						(targetPropertyName == null || binding.TargetPropertyName == targetPropertyName))
					{
						binding.SourceObject.PropertyChanged -= sourceObject_PropertyChanged;
						binding.TargetObject.PropertyChanged -= targetObject_PropertyChanged;
						_bindings.RemoveAt(n);
						_sourceObjectIds.Remove(binding.SourceObject.ObjectId);
						_targetObjectIds.Remove(binding.TargetObject.ObjectId);
					}
					else
						n++;
				}
				RestoreMissingBindings();
			}
		}

		private void RestoreMissingBindings()
		{
			if (!XLog.AssertNotNull(_bindings, "_bindings", "RestoreMissingBindings"))
				return;

			foreach(Binding binding in _bindings)
			{
				if (!_sourceObjectIds.Contains(binding.SourceObject.ObjectId))
				{
					_sourceObjectIds.Add(binding.SourceObject.ObjectId);
					binding.SourceObject.PropertyChanged += sourceObject_PropertyChanged;
				}

				if (binding.TargetObject != null)
				{
					if (!_targetObjectIds.Contains(binding.TargetObject.ObjectId))
					{
						_targetObjectIds.Add(binding.TargetObject.ObjectId);
						binding.TargetObject.PropertyChanged += targetObject_PropertyChanged;
					}
				}
			}
		}

		private void sourceObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!XLog.AssertNotNull(_bindings, "_bindings", "sourceObject_PropertyChanged"))
				return;

			XObject sourceObject = sender as XObject;
			if (!XLog.AssertNotNull(sourceObject, "sourceObject", "sourceObject_PropertyChanged"))
				return;

			// Index-based walk taking the lock per step, so a handler that adds or removes
			// bindings does not break the loop; the lock is not held while a binding runs.
			int n = 0;
			while (true)
			{
				Binding binding;
				lock (_bindings)
				{
					if (n >= _bindings.Count)
						break;
					binding = _bindings[n];
					n++;
				}

				// Skips a binding whose own write caused this change.
				lock (_bindings)
				{
					if (_bindingsInProgress.Contains(binding))
						continue;
				}

				if (binding.BindingType == XObjectBindingType.TwoWay ||
					binding.BindingType == XObjectBindingType.OneWayToTarget)
				{
					if (binding.SourceObject.ObjectId == sourceObject.ObjectId &&
						binding.SourcePropertyName == e.PropertyName)
					{
						try
						{
							lock (_bindings) _bindingsInProgress.Add(binding);
							if (binding.Action == null)
							{
								binding.SetTargetProperty();
							}
							else
							{
								// The action is posted and not awaited, so its in-progress mark is
								// already cleared when it runs.
								if (binding.RunActionOnUIThread)
									XObject.RunOnUIThread(() => binding.Action(binding.SourceObject, binding.SourcePropertyName));
								else
									binding.Action(binding.SourceObject, binding.SourcePropertyName);
							}
						}
						catch (Exception ex)
						{
							XLog.Error(ex);
						}
						finally
						{
							lock (_bindings) _bindingsInProgress.Remove(binding);
						}
					}
				}
			}
		}

		private void targetObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!XLog.AssertNotNull(_bindings, "_bindings", "targetObject_PropertyChanged"))
				return;

			XObject targetObject = sender as XObject;
			if (!XLog.AssertNotNull(targetObject, "targetObject", "targetObject_PropertyChanged"))
				return;

			int n = 0;
			while (true)
			{
				Binding binding;
				lock (_bindings)
				{
					if (n >= _bindings.Count)
						break;
					binding = _bindings[n];
					n++;
				}

				lock (_bindings)
				{
					if (_bindingsInProgress.Contains(binding))
						continue;
				}

				if (binding.BindingType == XObjectBindingType.TwoWay ||
					binding.BindingType == XObjectBindingType.OneWayToSource)
				{
					// Action bindings have no target, so the null check keeps them out of the
					// reverse path.
					if (binding.TargetObject != null &&
						binding.TargetObject.ObjectId == targetObject.ObjectId &&
						binding.TargetPropertyName == e.PropertyName)
					{
						try
						{
							lock (_bindings) _bindingsInProgress.Add(binding);
							binding.SetSourceProperty();
						}
						catch (Exception ex)
						{
							XLog.Error(ex);
						}
						finally
						{
							lock (_bindings) _bindingsInProgress.Remove(binding);
						}
					}
				}
			}
		}

		private class Binding
		{
			/// <summary>
			/// The object containing the property to get the value from.
			/// </summary>
			public XObject SourceObject;
			/// <summary>
			/// The name of the property of the source object.
			/// </summary>
			public string SourcePropertyName;
			/// <summary>
			/// The object containing the property to set to the value.
			/// </summary>
			public XObject TargetObject;
			/// <summary>
			/// The name of the property of the target object.
			/// </summary>
			public string TargetPropertyName;

			/// <summary>
			/// The binding type.
			/// </summary>
			public XObjectBindingType BindingType;

			/// <summary>
			/// A function that converts source objects top target objects.
			/// </summary>
			public Func<object, object> Converter;
			/// <summary>
			/// Optionally an action taking as parameters the their object itself and the property name from which to get the value.
			/// </summary>
			public Action<XObject, string> Action;

			/// <summary>
			/// Whether to run the action on the UI thread. This provides a way to manually override this as well as providing a
			/// workaround to achieve that for all MAUI applications, because we cannot touch the value of Device.IsInvokeRequired
			/// from this library and at the same time not have to take a dependency on MAUI or Xamarin.
			/// </summary>
			public bool RunActionOnUIThread = true;

			public Binding(XObject sourceObject, string sourcePropertyName, XObject targetObject, string targetPropertyName, XObjectBindingType bindingType, Func<object, object> converter)
			{
				this.SourceObject = sourceObject;
				this.SourcePropertyName = sourcePropertyName;
				this.TargetObject = targetObject;
				this.TargetPropertyName = targetPropertyName;
				this.BindingType = bindingType;
				this.Converter = converter;
			}

			/// <summary>
			/// Action bindings are always one way to target, so only source changes fire them.
			/// </summary>
			public Binding(XObject sourceObject, string sourcePropertyName, Action<XObject, string> action, bool runActionOnUIThread)
			{
				this.SourceObject = sourceObject;
				this.SourcePropertyName = sourcePropertyName;
				this.BindingType = XObjectBindingType.OneWayToTarget;
				this.Action = action;
				this.RunActionOnUIThread = runActionOnUIThread;
			}

			public void SetTargetProperty()
			{
				var sourceProperty = SourceObject.GetProperty(SourcePropertyName);
				if (Converter != null)
					sourceProperty = Converter(sourceProperty);
				SetProperty(TargetObject, TargetPropertyName, sourceProperty);
			}

			/// <summary>
			/// No converter on this path: the target value is written back to the source
			/// unconverted.
			/// </summary>
			public void SetSourceProperty()
			{
				var targetProperty = TargetObject.GetProperty(TargetPropertyName);
				SetProperty(SourceObject, SourcePropertyName, targetProperty);
			}

			private static void SetProperty(XObject targetObject, string propertyName, object propertyValue)
			{
				// Views are updated on the UI thread; other objects are set on the calling thread.
				if (targetObject is XView)
				{
					XObject.RunOnUIThread(() => { targetObject.SetProperty(propertyName, propertyValue); });
					return;
				}
				targetObject.SetProperty(propertyName, propertyValue);
			}
		}
	}
}

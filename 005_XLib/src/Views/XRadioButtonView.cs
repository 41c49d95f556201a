/*
 * A view that creates its platform radio button lazily and stores Checked in the property store. A
 * change to Checked raises CheckedChanged and, when the new value is true, runs ActionOnSelected.
 */
using System;
using XLib.Native.Views;

namespace XLib.Views
{
	// custom view with a native radio button
	public class XRadioButtonView : XView
	{
		public XRadioButtonView() : this(null, "")
		{
		}

		public XRadioButtonView(string text) : this(null, text)
		{
		}

		public XRadioButtonView(string name, string text) : base(name)
		{
			Text = text;
			Checked = false;
		}

		public override INativeView NativeView
        {
			get
            {
				// Created on first access and cached, so each view owns a single native radio
				// button.
				if (_nativeRadioButtonView == null)
					_nativeRadioButtonView = XPlatform.NativeViews.CreateRadioButtonView(this);
				return _nativeRadioButtonView;
			}
        }

		protected INativeRadioButtonView NativeRadioButtonView { get { return (INativeRadioButtonView)NativeView; } }

		// Bindable properties

		public bool Checked
        {
			get { return Get<bool>(false, "Checked"); }
			set { Set(value, "Checked"); }
		}

		// delegates

		public Action ActionOnSelected { get; private set; }

		EventHandler<EventArgs> CheckedChanged;

		// implementation

		protected override void OnPropertyChanged(string name)
		{
			if (name == "Checked")
			{
				OnCheckedChanged();
			}

			base.OnPropertyChanged(name);
		}
		protected virtual void OnCheckedChanged()
		{
			CheckedChanged?.Invoke(this, EventArgs.Empty);

			if (Checked)
			{
				ActionOnSelected?.Invoke();
			}
		}

		INativeRadioButtonView _nativeRadioButtonView;
	}
}

using System.Drawing;
using XLib.Drawing;
using XLib.Native.Views;

namespace XLib.Views
{
	//
	// This class implements a basic single line text control which can align itself within its view rectangle,
	// be bold in its font style and has vastly custom measure/layout code compared to XView and XLayoutView.
	//
	public class XTextView : XView
	{
		//
		// this is the native view handle. Note that this handle is valid when the native control
		// has been created. It would be null if not.
		//
		protected INativeTextView _nativeTextView;

		//
		// constructors
		//
		public XTextView() : this(null, null)
		{
		}

		public XTextView(string text) : this(null, text)
		{
		}

		public XTextView(string text, bool bold) : this(null, text, bold)
		{
		}

		public XTextView(string name, string text) : base(name)
		{
			// A null text is passed through unchanged here, unlike XTextEditView, which replaces
			// it with "".
			Text = text;
			PaddingAll = 3;
		}

		public XTextView(string name, string text, bool bold) : base(name)
		{
			Text = text;
			PaddingAll = 3;

			// This sets Bold on the existing Font object instead of replacing the font.
			Font.Bold = bold;
		}

		//
		// Override to create the native text view
		//
		public override INativeView NativeView
		{
			get
			{
				if (_nativeTextView == null)
				{
					_nativeTextView = XPlatform.NativeViews.CreateTextView(this);
				}

				return _nativeTextView;
			}
		}

		//
		// convenience accessor
		//
		public INativeTextView NativeTextView => (INativeTextView)NativeView;

		//
		// The alignment of the view.
		//
		public XContentAlignment TextAlign
		{
			get => GetProperty("TextAlign", XContentAlignment.TopLeft);
			set => SetProperty("TextAlign", value);
		}

		//
		// specifies whether or not text should word wrap when the text is longer than its width
		//
		public bool WordWrap
		{
			get => BoolProperty("WordWrap", true);
			set => SetProperty("WordWrap", value);
		}

		//
		// Specifies whether or not an ascender height space should be omitted in the resulting text measurement. This
		// is useful in cases where you want an element of text to be perfectly aligned with some other element.
		//
		public bool OmitAscenderSpace
		{
			get => BoolProperty("OmitAscenderSpace", false);
			set => SetProperty("OmitAscenderSpace", value);
		}

		//
		// Specifies whether or not a descender height space should be omitted in the resulting text measurement. This
		// is useful in cases where you want an element of text to be perfectly aligned with some other element.
		//
		public bool OmitDescenderSpace
		{
			get => BoolProperty("OmitDescenderSpace", false);
			set => SetProperty("OmitDescenderSpace", value);
		}

		//
		// When not zero, the size in pixels of a placed text shadow, useful for
		// placing the shadow behind lighter backgrounds so it still stands out.
		//
		public int TextShadowSize
		{
			get => IntProperty("TextShadowSize", 0);
			set => SetProperty("TextShadowSize", value);
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			// detect when properties change
			//
			if (propertyName == "WordWrap")
			{
				OnWordWrapChanged();
			}
			else if (propertyName == "TextAlign")
			{
				OnTextAlignChanged();
			}
			else if (propertyName == nameof(OmitAscenderSpace))
			{
				OnOmitAscenderSpaceChanged();
			}
			else if (propertyName == nameof(OmitDescenderSpace))
			{
				OnOmitDescenderSpaceChanged();
			}
			else if (propertyName == nameof(TextShadowSize))
			{
				OnTextShadowSizeChanged();
			}
			// call base
			//
			base.OnPropertyChanged(propertyName);

			// for any properties that would change the layout of the view, we need to
			// force a layout because they are not layout properties (because they are
			// not shared/generic across all views)
			//
			if (propertyName == "WordWrap" ||
				propertyName == "TextAlign" ||
				propertyName == "OmitAscenderSpace" ||
				propertyName == "OmitDescenderSpace")
			{
				RequiresLayout();
			}
			else if (propertyName == "TextShadowSize")
			{
				Invalidate();
			}
		}
		protected virtual void OnWordWrapChanged()
		{
		}

		protected virtual void OnTextAlignChanged()
		{
		}

		protected virtual void OnOmitAscenderSpaceChanged()
		{
		}

		protected virtual void OnOmitDescenderSpaceChanged()
        {

        }

		protected virtual void OnTextShadowSizeChanged()
        {
        }
	}
}

using System;
using System.Drawing;
using XLib.Drawing;
using XLib.Native.Views;

namespace XLib.Views
{
	//
	// This class implements a mutli-line text edit control.
	//
	public class XTextEditView : XView
	{
		//
		// this is the native view handle. Note that this handle is valid when the native control
		// has been created. It would be null if not.
		//
		protected INativeTextEditView _nativeTextEditView;

		//
		// Notifies that the view's text has changed. The View's Text property
		// already has the new text value when this event is emitted.
		//
		public event EventHandler TextChanged;

		// this is the native text length at a point in time. Numeric edit views only require layout
		// when this length changes.
		//
		private int _prevNumberTextLength = -1;

		//
		// constructors
		//
		public XTextEditView() : this(null, "")
		{
		}
		public XTextEditView(string text) : this(null, text)
		{
		}
		public XTextEditView(string name, string text) : base(name)
		{
			// ensure there is text
			Text = text ?? "";

			// border on bottom only
			Borders = new XThickness(0, 0, 0, 1);
			BorderColor = Color.DarkGray;
		}

		//
		// Override to create the native text edit view
		//
		public override INativeView NativeView
        {
            get
            {
                if (_nativeTextEditView == null)
                {
					// The native control is created lazily on first access, so _nativeTextEditView
					// stays null until NativeView is read.
					_nativeTextEditView = XPlatform.NativeViews.CreateTextEditView(this);
				}

				return _nativeTextEditView;
            }
        }

		//
		// Cancel ohandling the UI event
		//
		public override bool CanCancelUIEvent => true;

		//
		// convenience accessor
		//
		public INativeTextEditView NativeTextEditView => (INativeTextEditView)NativeView;


		//
		// Specifies whether or not a multiline text edit view has word wrap enabled
		//
		public bool WordWrap
		{
			get => Get(false);
			set => Set(value);
		}

		//
		// specifies the view's text align
		//
		public XContentAlignment TextAlign
		{
			get => Get(XContentAlignment.TopLeft);
			set => Set(value);
		}

		//
		// Whether or not the view can be edited by the user
		//
		public bool ReadOnly
        {
			get => Get(false);
			set => Set(value);
        }

		//
		// Whether or not the view is a single line text edit view or a multi-line
		//
		public bool SingleLine
		{
			get => Get(false);
			set => Set(value);
		}

		//
		// The input type for this text edit view
		//
		public XTextEditInputType InputType
		{
			get => Get(XTextEditInputType.Text);
			set => Set(value);
		}

		// For text type box, whether or not to capitaliaze sentences as the user types.
		//
		public bool CapitaliseSentences
		{
			get => Get(true);
			set => Set(value);
		}

		//
		// Specifies the maximum number of characters that a user can enter
		//
		public int MaxTextLength
		{
			// With no value set, input is limited to 10000 characters.
			get => Get(10000);
			set => Set(value);
		}

		public int CaretPosition
        {
			get => Get(0);
			set => Set(value);
        }

		public int SelectionLength
		{
			get => Get(0);
			set => Set(value);
		}

		//
		// whether or not to show native scroll bars in this view
		//
		public bool ShowScrollBars
		{
			get => Get(false);
			set => Set(value);
		}

		//
		// As the user scrolls this text edit view, this is the current position that it is scrolled in x/y
		//
		public Point ScrollPosition
        {
			get => Get(Point.Empty);
			set => Set(value);
        }

		//
		// Defines the style that the caret will show. This can be useful when readonly, allowing
		// text to be selected and copied, for example.
		//
		public XCaretStyle CaretStyle
        {
			get => Get(XCaretStyle.Default);
			set => Set(value);
        }

		//
		// The empty text message that shows in the view when there is no text, very useful for a placeholder experience.
		//
		public string EmptyTextMessage
		{
			get => Get("");
			set => Set(value);
		}

		public int TextLength 
		{
			get
			{
				// This reads the native control, creating it first if NativeView has not been
				// accessed yet.
				return NativeTextEditView.TextLength;
			}
		}

		//
		// Appends text to the edit view
		//
		public void AppendText(string text, Color color)
		{
			// This also creates the native view if it does not exist yet.
			NativeTextEditView.AppendText(text, color, true);
		}

		//
		// Clears the text from the text edit view
		//
		public override void Clear()
		{
			// The text is cleared through the Text property so OnTextChanged and TextChanged still
			// fire.
			Text = "";
		}

		//
		// Called by XView when text changes.
		//
		protected override void OnTextChanged()
		{
			// for numeric input, only update layout when the native text length differs from the length
			// that we last remembered.
			//
			if (InputType == XTextEditInputType.Number || InputType == XTextEditInputType.NumberWithDecimals)
			{
				// Number inputs only lay out again when the length changes, which avoids a layout
				// on every keystroke that keeps the width. The start value of -1 makes the first
				// change always lay out.
				if (_prevNumberTextLength != TextLength)
				{
					RequiresLayout();
				}

				_prevNumberTextLength = TextLength;
			}
			else
			{
				// always require layout when text changes
				//
				RequiresLayout();
			}

			// Raised after the layout request, and the Text property already holds the new value.
			TextChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

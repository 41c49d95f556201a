/*
 * Declares the contracts that platform view implementations fulfil. INativeView covers sizing,
 * rendering to a bitmap, suspending layout, invalidation and focus. The web, text edit and layout
 * interfaces extend it, while the message box contract stands on its own.
 */
using System.Drawing;
using System.Threading.Tasks;

using XLib.Drawing;
using XLib.Services;
using XLib.Views;

namespace XLib.Native.Views
{
	public interface INativeWebView : INativeView
	{
		void ScrollToElement (string id);
		void ScrollToY (int y);
	}

	public interface INativeWebView2 : INativeView
	{
		void Refresh();
	}

	public interface INativeTextEditView : INativeView
	{
		int TextLength { get; }
		void AppendText (string text, Color color, bool bold);
	}

	/// <summary>
	/// Layout containers add child management and vertical scrolling. The scroll position can be
	/// set, but the maximum can only be read.
	/// </summary>
	public interface INativeLayoutView : INativeView
	{
		void Add (INativeView child, int index = -1);	// -1 = add - not insert
		void Remove (INativeView child);

		bool VerticalScrolling { get; set; }
		int VerticalScrollPosition { get; set; }
		int MaxVerticalScrollPosition { get; }

		/// <summary>
		/// Call this first and use the returned size as the initial constraints to layout
		/// this control and its children... i.e. Width = returnedSize.Width - drawRect.Width
		/// </summary>
		Size GetScrollBarSizes (Rectangle constraints);
		
		void OnLayoutBegin ();
		void OnLayoutEnd ();
	}

	public interface INativeView
	{
		Size GetPreferredContentSize (Size constraints);

		XBitmap ToBitmap ();
		/// <summary>
		/// Rendering to a bitmap is offered both synchronously and as a Task.
		/// </summary>
		Task<XBitmap> ToBitmapAsync ();

		void SuspendLayout ();
		void ResumeLayout ();
		
		Rectangle ViewRect { get; set; }
		
		void Invalidate ();
		void Focus ();
		
		void BringToFront ();

		bool SupportsPadding { get; }

		void OnContentRectChanged ();
	}

	public interface INativeMessageBox
	{
		void Show ();
		void Close ();

		void EnableCustomButton (int index, bool enable);
		void FocusCustomButton (int index);
	}
}

namespace XLib.Native.Views
{
	/// <summary>
	/// These interfaces add no members; they only let code tell native view kinds apart by type.
	/// </summary>
	public interface INativeTextView : INativeView
	{
	}

	public interface INativeButtonView : INativeView
	{
	}

	public interface INativeCheckboxView : INativeView
	{
	}

	public interface INativeRadioButtonView : INativeView
	{
	}

	public interface INativeDatePickerView : INativeView
	{
	}

	public interface INativeCustomView : INativeView
	{
	}
}

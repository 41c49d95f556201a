/*
 * An Android ViewGroup that backs one XLib XView. It mirrors the XView's property changes (text,
 * font, enabled state, visibility, colours, border, padding) onto itself and an optional inner
 * content control. Its position comes from the XView's rectangles, Android touch and click events
 * are translated into XView UI events, and drawing is delegated to the XView through an XGraphics
 * wrapper. Subclasses create a native control, add it as a child, assign ContentControl and then
 * call the change hooks so its initial state matches the XView. Placement is driven by ViewRect,
 * because Android's own OnLayout pass is left empty.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using XLib;
using XLib.Drawing;
using XLib.Native;
using XLib.Native.Views;
using XLib.Views;

namespace XLibAndroid.Native.Views
{
	public class AndroidBaseView : ViewGroup, INativeView
	{
		protected static string ZERO_WIDTH_SPACE = "\u200b";

		private XView _xView;

		private Rectangle _viewRect;

		protected View _contentControl;

		/// <summary>
		/// Position of the last touch-up in the touched view's coordinates. Point.Empty suppresses
		/// the next Click.
		/// </summary>
		private global::System.Drawing.Point _lastMouseUp;

		protected View ContentControl
		{
			get
			{
				return _contentControl;
			}
			// The click, touch and focus handlers move from the old control to the new one, and
			// the new control picks up the XView's current enabled state.
			set
			{
				if (_contentControl != null)
				{
					RemoveDefaultClickListeners(_contentControl);
					_contentControl.FocusChange -= Control_FocusChange;
				}
				_contentControl = value;
				if (_contentControl != null)
				{
					AddDefaultClickListeners(_contentControl);
					_contentControl.FocusChange += Control_FocusChange;
					SetViewAndChildrenEnabled(_contentControl, _xView.Enabled);
				}
			}
		}

		private void Control_FocusChange(object sender, FocusChangeEventArgs e)
		{
			// Keeps the XView's focus flag in step with the native focus of the content control.
			_xView.Focused = e.HasFocus;
		}

		public XView XView => _xView;

		public virtual Rectangle ViewRect
		{
			get
			{
				return _viewRect;
			}
			set
			{
				// Only a real change triggers work: the hooks run around an Android Layout call
				// that uses the rectangle's edges directly.
				if (_viewRect != value)
				{
					OnContentRectChanging();
					_viewRect = value;
					Layout(_viewRect.Left, _viewRect.Top, _viewRect.Right, _viewRect.Bottom);
					OnContentRectChanged();
				}
			}
		}

		public AndroidBaseView(Context context, XView xView): base(context)
		{
			this._xView = xView;
			_xView.PropertyChanged += delegate(object sender, PropertyChangedEventArgs e)
			{
				OnXViewPropertyChanged(e.PropertyName);
			};
			// The native view id reuses the XView's ObjectId.
			base.Id = xView.ObjectId;
			// ViewGroups skip OnDraw by default, so without this line the XView would never be
			// asked to paint.
			SetWillNotDraw(false);
			Clickable = true;
			SetBackgroundColor(global::Android.Graphics.Color.Transparent);
			// Enabled state, visibility and border are synced here because ContentControl is still
			// null; subclasses sync text, font and colour after assigning their control.
			OnXViewEnabledChanged();
			OnXViewVisibleChanged();
			OnXViewNativeBorderChanged();
		}

		public virtual Size GetPreferredContentSize(Size maxSize)
		{
			Size size = Size.Empty;
			// With no content control, the preferred size is Size.Empty.
			if (ContentControl == null)
			{
				return size;
			}
			// An unconstrained dimension is measured as Unspecified, and any other as AtMost its
			// limit. For example, a max width of 200 lets the control be at most 200 wide.
			int widthMeasureSpec = (XObject.IsUnconstrained(maxSize.Width) ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified) : MeasureSpec.MakeMeasureSpec(maxSize.Width, MeasureSpecMode.AtMost));
			int heightMeasureSpec = (XObject.IsUnconstrained(maxSize.Height) ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified) : MeasureSpec.MakeMeasureSpec(maxSize.Height, MeasureSpecMode.AtMost));
			ContentControl.Measure(widthMeasureSpec, heightMeasureSpec);
			return new Size(ContentControl.MeasuredWidth, ContentControl.MeasuredHeight);
		}

		public virtual XBitmap ToBitmap()
		{
			// Renders at the view's current Width and Height over a white background.
			global::Android.Graphics.Bitmap bitmap = global::Android.Graphics.Bitmap.CreateBitmap(base.Width, base.Height, global::Android.Graphics.Bitmap.Config.Argb8888);
			bitmap.EraseColor(global::Android.Graphics.Color.White.ToArgb());
			global::Android.Graphics.Canvas c = new global::Android.Graphics.Canvas(bitmap);
			Draw(c);
			return new global::XLibAndroid.Drawing.AndroidBitmap(bitmap);
		}

		public virtual Task<XBitmap> ToBitmapAsync()
		{
			// Rendering is synchronous, and the result is wrapped in an already completed task.
			return Task.FromResult(ToBitmap());
		}

		public void SuspendLayout()
		{
		}

		public void ResumeLayout()
		{
		}

		public void Invalidate()
		{
			base.Invalidate();
		}

		public bool Focused
		{
			// When a content control exists, its focus is reported instead of this wrapper's.
			get
			{
				if (ContentControl != null)
				{
					return ContentControl.IsFocused;
				}
				return base.IsFocused;
			}
		}

		public virtual void Focus()
		{
			if (ContentControl != null)
			{
				ContentControl.RequestFocus();
			}
			else
			{
				RequestFocus();
			}
		}

		void INativeView.BringToFront()
		{
			BringToFront();
		}

		public virtual bool SupportsPadding => false;

		public virtual void OnContentRectChanging()
		{
		}

		public virtual void OnContentRectChanged()
		{
			if (ContentControl != null)
			{
				Rectangle contentRect = _xView.ContentRect;
				// Re-measures with Exactly only when the measured size differs from ContentRect.
				// For example, a control already measured at 100x40 skips measuring for a 100x40
				// rect.
				if (ContentControl.MeasuredWidth != contentRect.Width || ContentControl.MeasuredHeight != contentRect.Height)
				{
					int widthMeasureSpec = MeasureSpec.MakeMeasureSpec(contentRect.Width, MeasureSpecMode.Exactly);
					int heightMeasureSpec = MeasureSpec.MakeMeasureSpec(contentRect.Height, MeasureSpecMode.Exactly);
					ContentControl.Measure(widthMeasureSpec, heightMeasureSpec);
				}
				try
				{
					// ContentRect is applied as the child's position inside this view, and layout
					// exceptions are logged.
					ContentControl.Layout(contentRect.Left, contentRect.Top, contentRect.Right, contentRect.Bottom);
				}
				catch (Exception ex)
				{
					XLog.Error(ex);
				}
			}
		}

		public virtual void SaveInstanceState(ISettings settings, string prefix)
		{
		}

		public virtual void RestoreInstanceState(ISettings settings, string prefix)
		{
		}

		/// <summary>
		/// Dispatches by property name; names not listed are ignored. Subclasses override this to
		/// handle their own properties.
		/// </summary>
		protected virtual void OnXViewPropertyChanged(string propertyName)
		{
			if (propertyName == "Text")
			{
				OnXViewTextChanged();
			}
			else if (propertyName == "Font")
			{
				OnXViewFontChanged();
			}
			else if (propertyName == "Enabled")
			{
				OnXViewEnabledChanged();
			}
			else if (propertyName == "Visible")
			{
				OnXViewVisibleChanged();
			}
			else if (propertyName == "BackColor")
			{
				OnXViewBackColorChanged();
			}
			else if (propertyName == "EffectiveForeColor")
			{
				OnXViewEffectiveForeColorChanged();
			}
			else if (propertyName == "NativeBorder")
			{
				OnXViewNativeBorderChanged();
			}
			else if (propertyName == "Padding")
			{
				OnXViewPaddingChanged();
			}
		}

		/// <summary>
		/// An invisible zero-width space is appended, so the native text is never exactly
		/// XView.Text.
		/// </summary>
		protected virtual void OnXViewTextChanged()
		{
			if (ContentControl is TextView)
			{
				((TextView)ContentControl).Text = _xView.Text + ZERO_WIDTH_SPACE;
			}
			Invalidate();
		}

		protected virtual void OnXViewFontChanged()
		{
			if (ContentControl is TextView)
			{
				SetTextViewFontProperties((TextView)ContentControl, XView.Font);
			}
			Invalidate();
		}

		protected virtual void OnXViewEnabledChanged()
		{
			// Applies to this view and every descendant; see SetViewAndChildrenEnabled for how
			// enabled children are treated.
			SetViewAndChildrenEnabled(this, _xView.Enabled);
		}

		protected virtual void OnXViewVisibleChanged()
		{
			// Invisible keeps the view's space rather than collapsing it.
			base.Visibility = (_xView.Visible ? ViewStates.Visible : ViewStates.Invisible);
		}

		protected virtual void OnXViewBackColorChanged()
		{
			// Background colour is painted by the XView in OnDraw, so a redraw is all that is
			// needed.
			Invalidate();
		}

		protected virtual void OnXViewEffectiveForeColorChanged()
		{
			if (ContentControl is TextView)
			{
				((TextView)ContentControl).SetTextColor(Utils.ToAndroidColor(_xView.EffectiveForeColor));
			}
			Invalidate();
		}

		protected virtual void OnXViewNativeBorderChanged()
		{
			// A border is a 1-pixel black stroke drawable, and it replaces the transparent
			// background set in the constructor. Without a border the background is cleared to
			// null. Before API 16 the older SetBackgroundDrawable call is used, since the
			// Background setter only exists from API 16 on.
			if (_xView.NativeBorder)
			{
				GradientDrawable gradientDrawable = new GradientDrawable();
				gradientDrawable.SetStroke(1, global::Android.Graphics.Color.Black);
				if (Utils.ApiLessThan(XLib.Native.OSAndroid.AndroidVersion.Android_4_1_Api_16_JellyBean))
				{
					SetBackgroundDrawable(gradientDrawable);
				}
				else
				{
					Background = gradientDrawable;
				}
			}
			else
			{
				if (Utils.ApiLessThan(XLib.Native.OSAndroid.AndroidVersion.Android_4_1_Api_16_JellyBean))
				{
					SetBackgroundDrawable(null);
				}
				else
				{
					Background = null;
				}
			}
		}

		protected virtual void OnXViewPaddingChanged()
		{
		}

		/// <summary>
		/// The same handlers serve both the content control and, in AndroidCustomView, the view
		/// itself.
		/// </summary>
		protected void AddDefaultClickListeners(View contentControl)
		{
			contentControl.Click += _common_Click;
			contentControl.Touch += _common_Touch;
		}

		protected void RemoveDefaultClickListeners(View contentControl)
		{
			contentControl.Click -= _common_Click;
			contentControl.Touch -= _common_Touch;
		}

		private void _common_Click(object sender, EventArgs e)
		{
			try
			{
				// A click is forwarded only when the preceding touch-up left a position. Because
				// Point.Empty is (0,0), a release exactly at 0,0 also drops the click.
				if (!_lastMouseUp.IsEmpty)
				{
					_xView.NotifyFromNativeView(new XViewUIEventArgs(_xView, XViewUIEventType.Click, XMouseButton.Left, _lastMouseUp));
				}
			}
			catch (Exception ex)
			{
				global::XLib.XLog.Error(ex);
			}
		}

		private void _common_Touch(object sender, TouchEventArgs e)
		{
			try
			{
				XViewUIEventArgs xViewUIEventArgs = null;
				// Coordinates are relative to the touched view and truncated to int. Actions not
				// listed, such as a second pointer, produce no event and are left unhandled.
				switch (e.Event.ActionMasked)
				{
				case MotionEventActions.Down:
					xViewUIEventArgs = new XViewUIEventArgs(_xView, XViewUIEventType.MouseDown, XMouseButton.Left, new global::System.Drawing.Point((int)e.Event.GetX(), (int)e.Event.GetY()));
					// A touch-down moves focus to an enabled, focusable control before the event
					// is forwarded.
					if (sender is View view && view.Enabled && view.Focusable)
					{
						view.RequestFocus();
					}
					break;
				case MotionEventActions.Move:
					xViewUIEventArgs = new XViewUIEventArgs(_xView, XViewUIEventType.MouseMove, XMouseButton.Left, new global::System.Drawing.Point((int)e.Event.GetX(), (int)e.Event.GetY()));
					break;
				case MotionEventActions.Up:
				{
					// The drag state is read before the XView sees the up event. If a drag was in
					// progress, _lastMouseUp is cleared so the Click that follows is not
					// forwarded.
					bool isDragging = XView.GlobalIsDragging;
					_lastMouseUp = new global::System.Drawing.Point((int)e.Event.GetX(), (int)e.Event.GetY());
					xViewUIEventArgs = new XViewUIEventArgs(_xView, XViewUIEventType.MouseUp, XMouseButton.Left, _lastMouseUp);
					if (isDragging)
					{
						_lastMouseUp = global::System.Drawing.Point.Empty;
					}
					break;
				}
				case MotionEventActions.Cancel:
					xViewUIEventArgs = new XViewUIEventArgs(_xView, XViewUIEventType.Cancel);
					break;
				}
				if (xViewUIEventArgs != null)
				{
					_xView.NotifyFromNativeView(xViewUIEventArgs);
				}
				// The touch is consumed only when the XView marks the event handled; otherwise
				// Android continues its own processing, which can raise Click.
				e.Handled = xViewUIEventArgs != null && xViewUIEventArgs.Handled;
			}
			catch (Exception ex)
			{
				global::XLib.XLog.Error(ex);
			}
		}

		/// <summary>
		/// Calls to this method are compiled away unless DEBUG or DEBUGCAT is defined, and its body
		/// is empty.
		/// </summary>
		[Conditional("DEBUG")]
		[Conditional("DEBUGCAT")]
		protected static void DebugAssertNotInTouchHandler(string message)
		{
		}

		protected override void OnDraw(Canvas canvas)
		{
			if (_xView == null)
			{
				return;
			}
			try
			{
				// The canvas clip bounds become the dirty rectangle, and the XGraphics wrapper is
				// disposed once the XView has drawn.
				Rectangle dirtyRect = Utils.ToNetRectangle(canvas.ClipBounds);
				using XGraphics xGraphics = new XGraphics(new AndroidGraphics(base.Context, canvas, dirtyRect));
				_xView.OnDraw(xGraphics);
			}
			catch (Exception ex)
			{
				global::XLib.XLog.Error(ex);
			}
		}

		/// <summary>
		/// Left empty so Android layout passes never move children; placement comes from ViewRect
		/// and OnContentRectChanged.
		/// </summary>
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
		}

		public static void SetViewAndChildrenEnabled(View view, bool enabled)
		{
			// When enabling, an AndroidBaseView keeps its own XView.Enabled value, so a disabled
			// child stays disabled under an enabled parent. Disabling always propagates down the
			// whole subtree.
			if (enabled && view is AndroidBaseView)
			{
				try
				{
					enabled = ((AndroidBaseView)view).XView.Enabled;
				}
				catch (Exception ex)
				{
					global::XLib.XLog.Error(ex);
				}
			}
			view.Enabled = enabled;
			if (!(view is ViewGroup))
			{
				return;
			}
			ViewGroup viewGroup = (ViewGroup)view;
			for (int i = 0; i < viewGroup.ChildCount; i++)
			{
				SetViewAndChildrenEnabled(viewGroup.GetChildAt(i), enabled);
			}
		}

		protected void HideSoftKeyboard(View control)
		{
			// The input method manager is looked up by its system service name.
			InputMethodManager inputMethodManager = base.Context.GetSystemService("input_method") as InputMethodManager;
			if (global::XLib.XLog.AssertNotNull(inputMethodManager, "InputMethodManager", "HideSoftKeyboard"))
			{
				inputMethodManager.HideSoftInputFromWindow(control.WindowToken, HideSoftInputFlags.None);
			}
		}

		public static void SetTextViewFontProperties(TextView tv, XFont xFont)
		{
			global::Android.Graphics.Typeface typeface = AndroidPlatform.ToNativeTypeface(xFont);
			float size = xFont.Size;
			tv.TextSize = size;
			// The Bold style is requested only when the font wants bold and the typeface is not
			// already bold. Otherwise the Normal style is used and fake bold is cleared. TextSize
			// here is in scaled units.
			if (xFont.Bold && !typeface.IsBold)
			{
				tv.SetTypeface(typeface, TypefaceStyle.Bold);
			}
			else
			{
				tv.SetTypeface(typeface, TypefaceStyle.Normal);
				tv.Paint.FakeBoldText = false;
			}
		}
	}
}

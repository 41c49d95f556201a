// Stand-in for Android.Views of Mono.Android: views that keep the properties set on them and run
// Android's measure/layout passes (no drawing surface), the window an activity lays out at the
// screen's size, input events (a click listener makes its view clickable, as on Android) and the
// soft keyboard service.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Android.Views
{
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8,
	}

	public enum MeasureSpecMode
	{
		Unspecified = 0,
		Exactly = 0x40000000,
		AtMost = unchecked((int)0x80000000),
	}

	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0,
		Left = 3,
		Right = 5,
		Top = 48,
		Bottom = 80,
		CenterHorizontal = 1,
		CenterVertical = 16,
		Center = 17,
		FillHorizontal = 7,
		FillVertical = 112,
		Fill = 119,
		Start = 0x00800003,
		End = 0x00800005,
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3,
	}

	public class MotionEvent : Java.Lang.Object
	{
		private readonly float _x, _y;

		public MotionEvent(MotionEventActions action, float x, float y)
		{
			ActionMasked = action;
			_x = x;
			_y = y;
		}

		public MotionEventActions ActionMasked { get; }

		public MotionEventActions Action => ActionMasked;

		public float GetX() => _x;

		public float GetY() => _y;
	}

	public enum Keycode
	{
		Unknown = 0,
		Back = 4,
		Del = 67,
		Enter = 66,
		Tab = 61,
		Space = 62,
		Escape = 111,
		DpadUp = 19,
		DpadDown = 20,
		DpadLeft = 21,
		DpadRight = 22,
		MoveHome = 122,
		MoveEnd = 123,
		PageUp = 92,
		PageDown = 93,
	}

	public enum KeyEventActions
	{
		Down = 0,
		Up = 1,
	}

	[Flags]
	public enum MetaKeyStates
	{
		None = 0,
		ShiftOn = 0x1,
		AltOn = 0x2,
		CtrlOn = 0x1000,
	}

	public class KeyEvent : Java.Lang.Object
	{
		private readonly int _unicodeChar;

		public KeyEvent(KeyEventActions action, Keycode code, int unicodeChar = 0, MetaKeyStates metaState = MetaKeyStates.None)
		{
			Action = action;
			KeyCode = code;
			_unicodeChar = unicodeChar;
			MetaState = metaState;
		}

		public KeyEventActions Action { get; }

		public Keycode KeyCode { get; }

		public int UnicodeChar => _unicodeChar;

		public MetaKeyStates MetaState { get; }

		public bool IsCtrlPressed => (MetaState & MetaKeyStates.CtrlOn) != 0;

		public bool IsAltPressed => (MetaState & MetaKeyStates.AltOn) != 0;

		public bool IsShiftPressed => (MetaState & MetaKeyStates.ShiftOn) != 0;
	}

	public class Display : Java.Lang.Object
	{
		public Display(int displayId, string name)
		{
			DisplayId = displayId;
			Name = name;
		}

		public int DisplayId { get; }

		public string Name { get; }
	}

	public class ViewConfiguration : Java.Lang.Object
	{
		private readonly Context _context;

		private ViewConfiguration(Context context) => _context = context;

		public static ViewConfiguration Get(Context context) => new ViewConfiguration(context);

		/// <summary>
		/// Android's 8 dp touch slop in pixels.
		/// </summary>
		public int ScaledTouchSlop => (int)(8 * _context.Resources.DisplayMetrics.Density + 0.5f);
	}

	public class View : Java.Lang.Object
	{
		private static int _nextGeneratedId = 0x10000000;

		private ViewGroup _parent;
		private Window _window;
		private int _measuredWidth, _measuredHeight;
		private bool _enabled = true;

		public View(Context context)
		{
			Context = context;
		}

		public Context Context { get; }

		public Android.Content.Res.Resources Resources => Context.Resources;

		public int Id { get; set; } = -1;

		/// <summary>
		/// Ids start above 0x10000000 here; Android's generated ids start at 1 and stay below
		/// 0x01000000.
		/// </summary>
		public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref _nextGeneratedId);

		public IViewParent Parent => _parent;

		public ViewGroup.LayoutParams LayoutParameters { get; set; }

		public bool Clickable { get; set; }
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }

		public virtual bool Enabled
		{
			get => _enabled;
			set => _enabled = value;
		}

		public ViewStates Visibility { get; set; } = ViewStates.Visible;

		public Android.Graphics.Drawables.Drawable Background { get; set; }

		public Color BackgroundColor { get; private set; } = Color.Transparent;

		public StatusBarVisibility SystemUiVisibility { get; set; }

		public bool WillNotDraw { get; private set; }

		public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;

		public virtual void SetBackgroundColor(Color color) => BackgroundColor = color;

		public void SetBackgroundDrawable(Android.Graphics.Drawables.Drawable d) => Background = d;

		public IBinder WindowToken => RootWindow?.Token;

		/// <summary>
		/// The window of the tree this view is in, found through its root.
		/// </summary>
		internal Window RootWindow
		{
			get
			{
				View v = this;
				while (v._parent != null)
					v = v._parent;
				return v._window;
			}
		}

		internal void AttachToWindow(Window window) => _window = window;

		internal void SetParent(ViewGroup parent) => _parent = parent;

		// Frame

		public int Left { get; private set; }
		public int Top { get; private set; }
		public int Right { get; private set; }
		public int Bottom { get; private set; }
		public int Width => Right - Left;
		public int Height => Bottom - Top;

		public int PaddingLeft { get; private set; }
		public int PaddingTop { get; private set; }
		public int PaddingRight { get; private set; }
		public int PaddingBottom { get; private set; }

		public virtual void SetPadding(int left, int top, int right, int bottom)
		{
			PaddingLeft = left;
			PaddingTop = top;
			PaddingRight = right;
			PaddingBottom = bottom;
			RequestLayout();
		}

		public int ScrollX { get; private set; }
		public int ScrollY { get; private set; }

		public virtual void ScrollTo(int x, int y)
		{
			if (x == ScrollX && y == ScrollY)
				return;
			int oldX = ScrollX, oldY = ScrollY;
			ScrollX = x;
			ScrollY = y;
			OnScrollChanged(x, y, oldX, oldY);
		}

		protected virtual void OnScrollChanged(int l, int t, int oldl, int oldt) { }

		// Measure and layout passes, as Android runs them

		public int MeasuredWidth => _measuredWidth;
		public int MeasuredHeight => _measuredHeight;

		public bool IsLayoutRequested { get; private set; } = true;

		/// <summary>
		/// OnMeasure runs on every call; Android skips it when the specs are unchanged and no
		/// layout was requested, and throws when OnMeasure sets no measured size.
		/// </summary>
		public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// The default size is 0; Android defaults to the suggested minimum from the minimum
			// size and background.
			SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			_measuredWidth = measuredWidth;
			_measuredHeight = measuredHeight;
		}

		public static int GetDefaultSize(int size, int measureSpec)
		{
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.AtMost:
				case MeasureSpecMode.Exactly:
					return MeasureSpec.GetSize(measureSpec);
				default:
					return size;
			}
		}

		public static int ResolveSize(int size, int measureSpec)
		{
			int specSize = MeasureSpec.GetSize(measureSpec);
			switch (MeasureSpec.GetMode(measureSpec))
			{
				case MeasureSpecMode.AtMost: return Math.Min(size, specSize);
				case MeasureSpecMode.Exactly: return specSize;
				default: return size;
			}
		}

		public void Layout(int l, int t, int r, int b)
		{
			int oldW = Width, oldH = Height;
			bool changed = l != Left || t != Top || r != Right || b != Bottom;
			Left = l;
			Top = t;
			Right = r;
			Bottom = b;
			if (Width != oldW || Height != oldH)
				OnSizeChanged(Width, Height, oldW, oldH);
			IsLayoutRequested = false;
			// OnLayout runs on every call; Android runs it only when the frame changed or a layout
			// was requested.
			OnLayout(changed, l, t, r, b);
		}

		protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

		/// <summary>
		/// Marks this view and its parents for layout; the window runs a layout pass from the UI
		/// thread's queue.
		/// </summary>
		public virtual void RequestLayout()
		{
			IsLayoutRequested = true;
			if (_parent != null)
				_parent.RequestLayout();
			else
				_window?.ScheduleTraversal();
		}

		// Drawing: there is no surface, so a draw only runs the view's OnDraw on the canvas given.

		public virtual void Draw(Canvas canvas) => OnDraw(canvas);

		protected virtual void OnDraw(Canvas canvas) { }

		public void Invalidate() { }

		public void BringToFront() => _parent?.MoveToFront(this);

		// Focus

		public bool IsFocused => RootWindow?.FocusedView == this;

		/// <summary>
		/// Only this view counts here; Android's HasFocus is also true when a descendant holds
		/// focus.
		/// </summary>
		public bool HasFocus => IsFocused;

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public bool RequestFocus()
		{
			Window window = RootWindow;
			// Either flag suffices and Enabled is not checked; Android refuses focus to a disabled
			// view and in touch mode needs FocusableInTouchMode.
			if (window == null || !Focusable && !FocusableInTouchMode || Visibility != ViewStates.Visible)
				return false;
			View old = window.FocusedView;
			if (old == this)
				return true;
			window.FocusedView = this;
			old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			return true;
		}

		public virtual View FindFocus() => IsFocused ? this : null;

		public virtual View FindViewById(int id) => Id == id ? this : null;

		// Input

		private EventHandler _click;

		/// <summary>
		/// As Android's click listener does, subscribing makes the view clickable.
		/// </summary>
		public event EventHandler Click
		{
			add
			{
				_click += value;
				Clickable = true;
			}
			remove => _click -= value;
		}

		public event EventHandler<TouchEventArgs> Touch;

		/// <summary>
		/// A tap: the touch listeners see it first; unless they take it, the view clicks.
		/// </summary>
		public virtual bool DispatchTouchEvent(MotionEvent e)
		{
			// A disabled view returns false here; Android skips the touch listeners of a disabled
			// view but still consumes the event when it is clickable.
			if (!Enabled)
				return false;
			if (Touch != null)
			{
				var args = new TouchEventArgs(true, e);
				Touch(this, args);
				if (args.Handled)
					return true;
			}
			// Any Up clicks a clickable view, with no Down before it or check that the point lies
			// inside; Android needs the press to start and end on the view.
			if (e.ActionMasked == MotionEventActions.Up && Clickable)
				return PerformClick();
			return Clickable;
		}

		public virtual bool PerformClick()
		{
			if (_click == null)
				return false;
			_click(this, EventArgs.Empty);
			return true;
		}

		public virtual bool DispatchKeyEvent(KeyEvent e)
		{
			return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
		}

		public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;

		public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

		// Posting to the UI thread

		private static Handler UiHandler => Looper.MainLooper != null ? new Handler(Looper.MainLooper) : null;

		public bool Post(Action action)
		{
			// With no main Looper the action runs at once; Android queues it until the view is
			// attached to a window.
			if (UiHandler == null)
			{
				action();
				return true;
			}
			return UiHandler.Post(action);
		}

		/// <summary>
		/// With no main Looper the action is dropped and false returned; Android queues it until
		/// attachment and returns true.
		/// </summary>
		public bool PostDelayed(Action action, long delayMillis) => UiHandler?.PostDelayed(action, delayMillis) ?? false;

		public bool RemoveCallbacks(Action action)
		{
			UiHandler?.RemoveCallbacks(action);
			return true;
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;

			public bool HasFocus { get; }
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(bool handled, MotionEvent e)
			{
				Handled = handled;
				Event = e;
			}

			public bool Handled { get; set; }

			public MotionEvent Event { get; }
		}

		public static class MeasureSpec
		{
			private const int ModeMask = unchecked((int)0xC0000000);

			public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);

			public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);

			public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
		}
	}

	public interface IViewParent
	{
	}

	public abstract class ViewGroup : View, IViewParent
	{
		private readonly List<View> _children = new List<View>();

		protected ViewGroup(Context context) : base(context) { }

		public int ChildCount => _children.Count;

		public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

		public int IndexOfChild(View child) => _children.IndexOf(child);

		public virtual void AddView(View child) => AddView(child, -1);

		public virtual void AddView(View child, int index)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			if (index < 0 || index > _children.Count)
				_children.Add(child);
			else
				_children.Insert(index, child);
			child.SetParent(this);
			// Wrap-content is the default for every group here; on Android each group supplies its
			// own, such as match-parent in FrameLayout.
			if (child.LayoutParameters == null)
				child.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			RequestLayout();
		}

		public virtual void AddView(View child, LayoutParams layoutParams)
		{
			child.LayoutParameters = layoutParams;
			AddView(child, -1);
		}

		public virtual void RemoveView(View view)
		{
			if (_children.Remove(view))
			{
				view.SetParent(null);
				RequestLayout();
			}
		}

		public virtual void RemoveAllViews()
		{
			foreach (var child in _children)
				child.SetParent(null);
			_children.Clear();
			RequestLayout();
		}

		internal void MoveToFront(View child)
		{
			if (_children.Remove(child))
				_children.Add(child);
		}

		public override bool Enabled
		{
			get => base.Enabled;
			set => base.Enabled = value;
		}

		public override View FindViewById(int id)
		{
			if (Id == id)
				return this;
			foreach (var child in _children)
			{
				View found = child.FindViewById(id);
				if (found != null)
					return found;
			}
			return null;
		}

		public override View FindFocus()
		{
			if (IsFocused)
				return this;
			foreach (var child in _children)
			{
				View f = child.FindFocus();
				if (f != null)
					return f;
			}
			return null;
		}

		public override void Draw(Canvas canvas)
		{
			base.Draw(canvas);
			foreach (var child in _children.ToList())
			{
				if (child.Visibility != ViewStates.Visible)
					continue;
				canvas.Save();
				canvas.Translate(child.Left - ScrollX, child.Top - ScrollY);
				child.Draw(canvas);
				canvas.Restore();
			}
		}

		protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);

		/// <summary>
		/// The spec a child gets from its parent's spec and its own layout size (Android's rules).
		/// </summary>
		public static int GetChildMeasureSpec(int spec, int padding, int childDimension)
		{
			MeasureSpecMode specMode = MeasureSpec.GetMode(spec);
			int size = Math.Max(0, MeasureSpec.GetSize(spec) - padding);
			if (childDimension >= 0)
				return MeasureSpec.MakeMeasureSpec(childDimension, MeasureSpecMode.Exactly);
			// A child of an Unspecified parent gets size 0; Android, for apps targeting API 23 or
			// later, passes the parent's remaining size with the Unspecified mode.
			if (childDimension == LayoutParams.MatchParent)
				return specMode == MeasureSpecMode.Unspecified ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified) : MeasureSpec.MakeMeasureSpec(size, specMode);
			return specMode == MeasureSpecMode.Unspecified ? MeasureSpec.MakeMeasureSpec(0, MeasureSpecMode.Unspecified) : MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.AtMost);
		}

		protected void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
		{
			LayoutParams lp = child.LayoutParameters ?? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
			child.Measure(GetChildMeasureSpec(parentWidthMeasureSpec, PaddingLeft + PaddingRight, lp.Width),
				GetChildMeasureSpec(parentHeightMeasureSpec, PaddingTop + PaddingBottom, lp.Height));
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}
	}

	[Flags]
	public enum WindowManagerFlags
	{
		KeepScreenOn = 0x80,
		Fullscreen = 0x400,
	}

	public enum WindowFeatures
	{
		NoTitle = 1,
	}

	[Flags]
	public enum SystemUiFlags
	{
		Visible = 0,
		LowProfile = 1,
		HideNavigation = 2,
		Fullscreen = 4,
		LayoutStable = 256,
		LayoutHideNavigation = 512,
		LayoutFullscreen = 1024,
		Immersive = 2048,
		ImmersiveSticky = 4096,
	}

	[Flags]
	public enum StatusBarVisibility
	{
		Visible = 0,
		Hidden = 1,
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }

		/// <summary>
		/// Only width and height are copied and 0 returned; Android copies all the window
		/// attributes and returns a mask of the fields that changed.
		/// </summary>
		public int CopyFrom(WindowManagerLayoutParams o)
		{
			Width = o.Width;
			Height = o.Height;
			return 0;
		}
	}

	public sealed class WindowInsets
	{
		public static class Type
		{
			public static int StatusBars() => 1;

			public static int NavigationBars() => 2;
		}
	}

	public interface IWindowInsetsController
	{
		int SystemBarsBehavior { get; set; }
		void Hide(int types);
		void Show(int types);
	}

	internal class WindowInsetsController : IWindowInsetsController
	{
		public int SystemBarsBehavior { get; set; }

		public int HiddenTypes { get; private set; }

		public void Hide(int types) => HiddenTypes |= types;

		public void Show(int types) => HiddenTypes &= ~types;
	}

	/// <summary>
	/// The window of an activity or dialog. Its decor view holds the content view and is laid out
	/// at the screen's size whenever a view in it asks for layout.
	/// </summary>
	public class Window : Java.Lang.Object
	{
		private readonly Context _context;
		private FrameLayoutDecor _decorView;
		private bool _traversalScheduled;

		public Window(Context context) => _context = context;

		internal IBinder Token { get; } = new Binder();

		internal View FocusedView { get; set; }

		public View DecorView
		{
			get
			{
				if (_decorView == null)
				{
					_decorView = new FrameLayoutDecor(_context);
					_decorView.AttachToWindow(this);
				}
				return _decorView;
			}
		}

		public View CurrentFocus => FocusedView;

		public WindowManagerFlags Flags { get; private set; }

		public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

		public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;

		public bool DecorFitsSystemWindows { get; private set; } = true;

		public void SetDecorFitsSystemWindows(bool decorFitsSystemWindows) => DecorFitsSystemWindows = decorFitsSystemWindows;

		public IWindowInsetsController InsetsController { get; } = new WindowInsetsController();

		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

		public void SetContentView(View view)
		{
			// The content view becomes the decor's only child; on Android it goes into a content
			// frame inside the decor, the one with id android.R.id.content.
			var decor = (ViewGroup)DecorView;
			decor.RemoveAllViews();
			decor.AddView(view, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
		}

		internal void ScheduleTraversal()
		{
			if (_traversalScheduled || !(_context is Android.App.Activity activity) || !activity.IsResumed || Looper.MainLooper == null)
				return;
			_traversalScheduled = true;
			new Handler(Looper.MainLooper).Post(PerformTraversal);
		}

		/// <summary>
		/// Measures and lays out the decor view at the screen's size.
		/// </summary>
		public void PerformTraversal()
		{
			_traversalScheduled = false;
			var metrics = _context.Resources.DisplayMetrics;
			View decor = DecorView;
			// Every window fills the whole screen; its Attributes and hidden system bars change
			// nothing, while on Android they set the window's size.
			decor.Measure(View.MeasureSpec.MakeMeasureSpec(metrics.WidthPixels, MeasureSpecMode.Exactly),
				View.MeasureSpec.MakeMeasureSpec(metrics.HeightPixels, MeasureSpecMode.Exactly));
			decor.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
		}

		private class FrameLayoutDecor : Android.Widget.FrameLayout
		{
			public FrameLayoutDecor(Context context) : base(context) { }
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags
	{
		None = 0,
	}

	[Flags]
	public enum ImeAction
	{
		None = 1,
		Go = 2,
		Search = 3,
		Send = 4,
		Next = 5,
		Done = 6,
	}

	/// <summary>
	/// There is no soft keyboard; hiding it succeeds.
	/// </summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
	}
}

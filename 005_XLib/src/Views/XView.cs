/*
 * Abstract base for platform views: each instance pairs a property bag inherited from XObject with
 * a NativeView that does the actual rendering. Property changes go through OnPropertyChanged,
 * which routes them to hooks that either request a new layout or redraw. Views form a tree through
 * an observable child collection whose change handler keeps parent links and native children in
 * sync. Measuring (GetPreferredSize) and arranging (the ViewRect setter and PerformLayout) share
 * dirty flags, size caches and a nested suspend counter. Input from the native side enters through
 * Notify, which handles clicks, long presses and drags (with velocity tracking in static state)
 * and then bubbles unhandled events to the parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using XLib.Drawing;
using XLib.Native;
using XLib.Native.Views;

namespace XLib.Views {
/// <summary>
/// Subclasses supply NativeView and may override LayoutContent, the change hooks and the UI event
/// hooks; ordering compares Text.
/// </summary>
public abstract class XView : XObject, IComparable<XView> {
  /// <summary>
  /// These flags are read once from XPlatform in the static constructor; the combined Maui and
  /// WinForms flags are derived from the three basic ones there.
  /// </summary>
  public static readonly bool IsAndroid;
  public static readonly bool IsWindows;
  public static readonly bool IsMaui;
  public static readonly bool IsMauiAndroid;
  public static readonly bool IsMauiWindows;
  public static readonly bool IsWinForms;

  /// <summary>
  /// Every layout, focus, invalidation, bitmap and preferred-size request of this class is
  /// forwarded to this object, so subclasses must return a non-null view from the moment it is
  /// first used.
  /// </summary>
  public abstract INativeView NativeView { get; }

  private XView _parent;
  /// <summary>
  /// Created lazily by the ChildViews getter; members such as ChildViewCount, HasChildViews and
  /// Contains test it for null so that they do not create an empty collection.
  /// </summary>
  private XCollection<XView> _childViews;

  /// <summary>
  /// Class-wide default thicknesses; the static constructor sets all three to zero through
  /// ResetXViewDefaults.
  /// </summary>
  public static XThickness XViewDefaultMargins { get; set; }
  public static XThickness XViewDefaultBorders { get; set; }
  public static XThickness XViewDefaultPadding { get; set; }

  /// <summary>
  /// Runs before first use of the class, so the platform flags and defaults are ready before any
  /// constructor. IsWinForms is true only for Windows without Maui.
  /// </summary>
  static XView() {
    IsAndroid = XPlatform.IsAndroid;
    IsWindows = XPlatform.IsWindows;
    IsMaui = XPlatform.IsMaui;
    IsMauiAndroid = IsMaui && IsAndroid;
    IsMauiWindows = IsMaui && IsWindows;
    IsWinForms = IsWindows && !IsMaui;

    ResetXViewDefaults();
  }

  /// <summary>
  /// Public so that callers can put the defaults back to zero thickness after changing them.
  /// </summary>
  public static void ResetXViewDefaults() {
    // All views have no margins by default.
    XViewDefaultMargins = new XThickness(0);

    // XViews do not have default borders.
    XViewDefaultBorders = new XThickness(0);

    // XViews do not have default paddings.
    XViewDefaultPadding = new XThickness(0);
  }

  #region Event Notifications

  /// <summary>
  /// Shared by all views and invoked in NotifyFromNativeView before the view's own handling; a
  /// handler that sets Handled stops the call to Notify.
  /// </summary>
  private static EventHandler<XViewUIEventArgs> GlobalUIEvent;
  /// <summary>
  /// Invoked by OnDoubleClick; whether it is null decides, in Notify, whether a double click stops
  /// after the handler.
  /// </summary>
  private EventHandler<XViewUIEventArgs> DoubleClick;
  public event EventHandler<XViewUIEventArgs> UIEvent;
  public event EventHandler<XViewUIEventArgs> Click;
  public event EventHandler<XViewUIEventArgs> RightClickLongPress;

  /// <summary>
  /// Raised by OnSizeChanged when the ViewRect setter sees a different size.
  /// </summary>
  public event EventHandler SizeChanged;

  #endregion // Event Notifications

  /// <summary>
  /// Dirty flags: _needMeasure is cleared only by a successful GetPreferredSize, _needLayout by the
  /// ViewRect setter or PerformLayout. New views start with both set.
  /// </summary>
  protected bool _needMeasure = true;
  protected bool _needLayout = true;
  /// <summary>
  /// Guards RequiresLayout so that repeated calls do not walk up to the parents again until a
  /// layout has reset it.
  /// </summary>
  bool _requiresLayoutCalled;
  /// <summary>
  /// Nesting counter for SuspendLayout and ResumeLayout; layout is skipped while this or any
  /// ancestor counter is above zero.
  /// </summary>
  int _suspendLayout;
  /// <summary>
  /// A view without a parent is laid out by PerformLayout only when this is true.
  /// </summary>
  public bool IsTopTopLevelView;

  public XView() : this(null) { }

  /// <summary>
  /// A null or empty name leaves Name unset. Setting FontSize here reads the Font getter, which
  /// creates the view's XFont.
  /// </summary>
  public XView(string name) {
    if (!string.IsNullOrEmpty(name)) Name = name;
    FontSize = XPlatform.NativeViews.DefaultFontSize;
    ForeColor = XPlatform.NativeViews.DefaultTextColor;
  }

  /// <summary>
  /// Null is stored as an empty string and the getter maps a stored null to "", so Text never
  /// returns null.
  /// </summary>
  public virtual string Text { get { return Get<string>("", "Text") ?? ""; } set { Set(value ?? "", "Text"); } }

  // Binds the Text property of this XView to a property of another XObject. When no converter
  // is given, XConverters.ToString is used to convert the source value to a string.
  public void BindTextTo(XObject obj, string property, Func<object, object> converter = null) {
    // One-way binding: changes of the source property are pushed into Text, not the other way
    // round.
    Bind(obj, property, this, "Text", XObjectBindingType.OneWayToTarget,
      converter ?? XConverters.ToString);
  }

  /// <summary>
  /// The getter creates a default XFont on first read and stores it without raising a change, so
  /// merely reading Font does not trigger a layout. The setter moves the change subscription from
  /// the old font to the new one, so only the current font forwards its inner changes.
  /// </summary>
  public XFont Font {
    get {
      var font = Get<XFont>(null, "Font");
      if (font == null) {
        font = new XFont();
        font.PropertyChanged += _Font_PropertyChanged;
        SetPropertyWithoutNotify("Font", font);
      }
      return font;
    }
    set {
      // A null font is rejected and the current font stays.
      if (!XLog.AssertNotNull(value, "Font", "Font")) return;
      var font = Get<XFont>(null, "Font");
      if (font != value) {
        if (font != null) font.PropertyChanged -= _Font_PropertyChanged;
        font = value;
        if (font != null) font.PropertyChanged += _Font_PropertyChanged;
        Set(font, "Font");
      }
    }
  }

  /// <summary>
  /// Turns any change inside the XFont (name, size, bold) into a "Font" change on this view, which
  /// in turn calls OnFontChanged and requests a layout.
  /// </summary>
  private void _Font_PropertyChanged(object sender, PropertyChangedEventArgs e) {
    OnPropertyChanged("Font");
  }

  /// <summary>
  /// The font shortcuts all go through the Font getter, so reading any of them creates the font
  /// when none exists yet.
  /// </summary>
  public string FontName { get { return Font.Name; } set { Font.Name = value; } }

  public virtual float FontSize { get { return Font.Size; } set { Font.Size = value; } }

  public int FontSizePixels { get { return Font.Height; } }

  /// <summary>
  /// Returns the platform default, not the size of this view's font.
  /// </summary>
  public float DefaultFontSize { get { return XPlatform.DefaultFontSize; } }

  public bool BoldFont { get { return Font.Bold; } set { Font.Bold = value; } }

  /// <summary>
  /// Enabled defaults to true; a change recomputes EffectiveForeColor and redraws.
  /// </summary>
  public bool Enabled {
    get { return Get<bool>(true, "Enabled"); }
    set { Set(value, "Enabled"); }
  }

  /// <summary>
  /// Unlike BindTextTo, a null converter is passed on as it is.
  /// </summary>
  public void BindEnabledTo(XObject obj, string property, Func<object, object> converter = null) {
    Bind(obj, property, this, "Enabled", XObjectBindingType.OneWayToTarget, converter);
  }

  public bool Visible {
    get { return Get<bool>(true, "Visible"); }
    set { Set(value, "Visible"); }
  }

  public void BindVisibleTo(XObject obj, string property, Func<object, object> converter = null) {
    Bind(obj, property, this, "Visible", XObjectBindingType.OneWayToTarget, converter);
  }

  /// <summary>
  /// Stored only; OnPropertyChanged has no case for it.
  /// </summary>
  public bool NativeBorder {
    get { return Get<bool>(false, "NativeBorder"); }
    set { Set(value, "NativeBorder"); }
  }

  /// <summary>
  /// Defaults to true: the view's visibility then affects the parent's layout, as OnVisibleChanged
  /// shows.
  /// </summary>
  public bool GoneWhenNotVisible {
    get { return Get<bool>(true, "GoneWhenNotVisible"); }
    set { Set(value, "GoneWhenNotVisible"); }
  }

  // TabStop property of XView tells whether the XView is included into the default tab order of the controls
  // when 'Tab' key is pressed and the focus is moved to another control.
  public bool TabStop {
    get { return Get<bool>(true, "TabStop"); }
    set { Set(value, "TabStop"); }
  }

  /// <summary>
  /// Asks the native view for focus; the Focused property is not changed here.
  /// </summary>
  public virtual void Focus() {
    NativeView.Focus();
  }

  public bool Focused {
    get { return Get<bool>(false, "Focused"); }
    set { Set(value, "Focused"); }
  }

  // Returns the innermost focused view of the hierarchy below this view, or this view itself when
  // no child view is focused. Returns null when this view is not focused.
  public XView FocusedView {
    // Each pass searches the current view's subtree for a Focused child, direct children first.
    // Example: A, its child B and B's child C are focused: the first pass returns B, the second C,
    // the third null, so C is returned.
    get {
      if (!Focused) return null;
      var focusedView = this;
      while(true) {
        var view = focusedView.ChildViewWithProperty("Focused", true, true);
        if (view == null) break;
        focusedView = view;
      }
      return focusedView;
    }
  }

  /// <summary>
  /// Transparent by default, which OnDraw treats as no background fill.
  /// </summary>
  public Color BackColor { get { return Get(Color.Transparent, "BackColor"); } set { Set(value, "BackColor"); } }
  /// <summary>
  /// Field mirror of the "BorderColor" property so that OnDraw can read it directly; kept in sync
  /// by both the setter and OnPropertyChanged.
  /// </summary>
  Color _borderColor = Color.Black;

  public Color ForeColor { get { return Get(Color.Black, "ForeColor"); } set { Set(value, "ForeColor"); } }

  /// <summary>
  /// Until UpdateEffectiveForeColor first stores a value, this falls back to ForeColor.
  /// </summary>
  public Color EffectiveForeColor { get { return Get(ForeColor, "EffectiveForeColor"); }
                                    protected set { Set(value, "EffectiveForeColor"); } }

  // The BackgroundBrush setting overrides the BackColor when the background is drawn.
  XBrush _backgroundBrush;
  /// <summary>
  /// Kept in a field instead of the property bag, so it raises its own change notice and redraws
  /// here instead of going through a case in OnPropertyChanged.
  /// </summary>
  public XBrush BackgroundBrush {
    get {
      return _backgroundBrush;
    }
    set {
      if (_backgroundBrush != value) {
        _backgroundBrush = value;
        OnPropertyChanged("BackgroundBrush");
        Invalidate();
      }
    }
  }

  public XBitmap BackgroundImage { get { return Get<XBitmap>(null, "BackgroundImage"); }
                                   set { Set(value, "BackgroundImage"); } }

  public XContentStretch BackgroundImageStretch {
    get { return Get(XContentStretch.Stretch, "BackgroundImageStretch"); }
    set { Set(value, "BackgroundImageStretch"); }
  }

  /// <summary>
  /// The base notification runs first, then the property name picks the hook; these names must
  /// match the strings used by the property accessors or the hooks stop firing.
  /// </summary>
  protected override void OnPropertyChanged(string property) {
    base.OnPropertyChanged(property);
    switch (property) {
    case "Text": OnTextChanged(); break;
    case "Font": OnFontChanged(); break;
    case "Enabled": OnEnabledChanged(); break;
    case "Focused": OnFocusedChanged(); break;
    case "ForeColor": OnForeColorChanged(); break;
    case "BackColor": OnBackColorChanged(); break;
    // Re-reads the stored value so _borderColor also follows a change made through SetProperty
    // instead of the BorderColor setter.
    case "BorderColor": _borderColor = GetProperty("BorderColor", default(Color)); Invalidate(); break;
    case "Visible": OnVisibleChanged(); break;
    case "WidthFillParent":
    case "HeightFillParent":
    case "MaximumViewWidth":
    case "MinimumContentWidth":
    case "MaximumViewHeight":
      // Changing any of the sizing properties requires recalculating the view layout.
      RequiresLayout();
      break;

    case "GoneWhenNotVisible":
      RequiresLayout();
      // The parent has to lay out again, since the view may now take space or not.
      Parent?.RequiresLayout();
      break;

    case "Margins":
      // Device margins are recomputed here, before the content rectangle, because
      // RecalcContentRect reads them.
      _deviceMargins = Margins.Scaled(XPlatform.NativeViews.DevicePixelScaling);
      RecalcContentRect();
      RequiresLayout(); Invalidate();
      break;

    case "BackgroundImage":
    case "BackgroundImageStretch":
      Invalidate();
      break;
    }
  }

  /// <summary>
  /// Text and font changes alter the measured size, so both request a new layout.
  /// </summary>
  protected virtual void OnTextChanged() { RequiresLayout(); }

  protected virtual void OnFontChanged() { RequiresLayout(); }

  protected virtual void OnEnabledChanged() {
    UpdateEffectiveForeColor();
    Invalidate();
  }

  /// <summary>
  /// A focus change stops a pending long-press detection, so a press that lost focus does not raise
  /// RightClickLongPress.
  /// </summary>
  protected virtual void OnFocusedChanged() {
    LongPressDetectCancel();
    Invalidate();
  }

  protected virtual void OnForeColorChanged() { UpdateEffectiveForeColor(); Invalidate(); }

  protected virtual void UpdateEffectiveForeColor() {
    // If Enabled == false then the color is blended towards the background color.
    if (!Enabled) EffectiveForeColor = XUtils.Interpolate(ForeColor, BackColor, 0.33f);
    else EffectiveForeColor = ForeColor;
  }

  /// <summary>
  /// The disabled text color is blended with BackColor, so a background change also recomputes it.
  /// </summary>
  protected virtual void OnBackColorChanged() {
    UpdateEffectiveForeColor(); Invalidate();
  }

  /// <summary>
  /// When GoneWhenNotVisible is false the parent is not asked to lay out again.
  /// </summary>
  protected virtual void OnVisibleChanged() {
    // The parent needs to lay out again when a view that is gone when not visible changes its visibility.
    if (GoneWhenNotVisible && _parent != null)
      _parent.RequiresLayout();
  }

  // Margins reserve spare room around the XView. Margins are given in device independent units, while
  // DeviceMargins holds the same values scaled to device pixels.
  XThickness _deviceMargins;
  /// <summary>
  /// Kept in the property bag with zero as default; Set leads to the "Margins" case, which scales
  /// the device margins and lays out again.
  /// </summary>
  public XThickness Margins {
    get { return Get(new XThickness(), "Margins"); }
    set {
      Set(value, "Margins");
    }
  }
  /// <summary>
  /// The setter replaces Margins with a uniform thickness only when All differs, which avoids a
  /// needless layout.
  /// </summary>
  public int MarginsAll {
    get { return Margins.All; }
    set { if (Margins.All != value) Margins = new XThickness(value); }
  }

  // DeviceMargins are the margins in device pixels.
  public XThickness DeviceMargins { get { return _deviceMargins; } }

  XThickness _borders;
  /// <summary>
  /// The setter keeps the device borders, the cached border path and the content rectangle
  /// consistent before notifying; assigning an equal value returns without side effects.
  /// </summary>
  public XThickness Borders {
    get { return _borders; }
    set {
      if (_borders == value) return;
      _borders = value;
      _deviceBorders = _borders.Scaled(XPlatform.NativeViews.DevicePixelScaling);
      _borderPath = null;
      RecalcContentRect();
      OnPropertyChanged("Borders");
      RequiresLayout();
      Invalidate();
    }
  }

  /// <summary>
  /// Builds a uniform thickness only when All differs from the given value.
  /// </summary>
  public int BordersAll { 
    get { return _borders.All; }
    set { if (_borders.All != value) Borders = new XThickness(value); } }
  XThickness _deviceBorders;
  public XThickness DeviceBorders { get { return _deviceBorders; } }

  /// <summary>
  /// Set raises "BorderColor", whose case re-reads the value and redraws.
  /// </summary>
  public Color BorderColor {
    get { return _borderColor; }
    set {
      if (_borderColor != value) {
        _borderColor = value;
        Set(value, "BorderColor");
      }
    }
  }
  // BorderCornerRadius = 0 produces standard square boxes, while
  // BorderCornerRadius > 0 creates rounded corners to the border.
  int _borderCornerRadius;
  /// <summary>
  /// Clearing _borderPath makes OnDraw rebuild the outline with the new radius; no layout is
  /// requested because the radius does not change any size.
  /// </summary>
  public int BorderCornerRadius {
    get { return _borderCornerRadius; }
    set {
      if (_borderCornerRadius != value) {
        _borderCornerRadius = value;
        _borderPath = null;
        OnPropertyChanged("BorderCornerRadius");
        Invalidate();
      }
    }
  }

  // Padding reserves room inside the borders, around the content of the view.
  XThickness _padding;
  /// <summary>
  /// When the native view supports padding itself, device padding is left out of ContentRect and of
  /// the reserved space in GetPreferredSize.
  /// </summary>
  public XThickness Padding {
    get { return _padding; }
    set {
      if (_padding == value) return;
      _padding = value;
      _devicePadding = _padding.Scaled(XPlatform.NativeViews.DevicePixelScaling);
      RecalcContentRect();
      OnPropertyChanged("Padding");
      RequiresLayout(); Invalidate();
    }
  }

  public int PaddingAll {
    get { return _padding.All; }
    set { if (_padding.All != value) Padding = new XThickness(value); } }

  XThickness _devicePadding;
  public XThickness DevicePadding { get { return _devicePadding; } }

  #region Parent-child relation model

  /// <summary>
  /// Raised by OnChildViewsChanged after parent links and native children are updated and before
  /// the layout request.
  /// </summary>
  public event EventHandler<NotifyCollectionChangedEventArgs> ChildViewsChanged;

  /// <summary>
  /// Changing Parent only replaces this link and raises "Parent"; it does not put the view into the
  /// new parent's ChildViews, where OnChildViewsChanged sets the link itself.
  /// </summary>
  public XView Parent {
    get { return _parent; }
    set {
      if (_parent != value) {
        _parent = value;
        OnPropertyChanged("Parent");
      }
    }
  }

  public int ChildViewCount { get { return _childViews != null ? _childViews.Count : 0; } }

  /// <summary>
  /// An index out of range, or a view with no children, gives null instead of an exception.
  /// </summary>
  public XView ChildViewAt(int index) {
    if (_childViews == null || index < 0 || index >= _childViews.Count) return null;
    return _childViews[index];
  }

  /// <summary>
  /// Checks all direct children first and only then recurses into each child in order. A stored
  /// null never matches, because the stored value must be non-null before Equals is called.
  /// </summary>
  public XView ChildViewWithProperty(string prop, object value, bool recursive = false) {
    if (!HasChildViews) return null;
    foreach (var childView in ChildViews) {
      var v = childView.GetProperty(prop);
      if (v != null && v.Equals(value)) return childView;
    }
    if (recursive) {
      foreach (var childView in ChildViews) {
        var v = childView.ChildViewWithProperty(prop, value, recursive: true);
        if (v != null) return v;
      }
    }

    return null;
  }

  public XView ChildViewWithName(string name, bool recursive = false) {
    return ChildViewWithProperty("Name", name, recursive);
  }

  public XView ChildViewWithText(string text, bool recursive = false) {
    return ChildViewWithProperty("Text", text, recursive);
  }

  /// <summary>
  /// Unlike the other lookups this reads ChildViews directly, which creates an empty collection on
  /// a view that has none. IsAssignableFrom makes subclasses of the type match too.
  /// </summary>
  public XView ChildViewWithType(Type type, bool recursive = false) {
    foreach (var childView in ChildViews) {
      if (type.IsAssignableFrom(childView.GetType())) return childView;
    }
    if (recursive) {
      foreach (var childView in ChildViews) {
        var v = childView.ChildViewWithType(type, recursive: true);
        if (v != null) return v;
      }
    }

    return null;
  }

  public bool HasChildViews { get { return _childViews != null && _childViews.Count > 0; } }

  /// <summary>
  /// The first read creates an observable collection and hooks its changes, so every later Add,
  /// Insert, Remove or Clear goes through OnChildViewsChanged.
  /// </summary>
  public XCollection<XView> ChildViews {
    get {
      if (_childViews == null) {
        _childViews = new XCollection<XView>(/*observable:*/ true);
        _childViews.CollectionChanged += (s, e) => OnChildViewsChanged(s, e);
      }
      return _childViews;
    }
  }

  /// <summary>
  /// Removed views lose their parent and native child first, then added views are attached. A view
  /// that still has another parent is removed from it first; when its parent is already this view,
  /// Assert returns false and that removal is skipped. Each affected view raises "Parent", then
  /// ChildViewsChanged fires and a layout is requested.
  /// </summary>
  protected virtual void OnChildViewsChanged(object sender, NotifyCollectionChangedEventArgs args) {
    var addToNative = NativeView as INativeLayoutView;
    if (args.OldItems != null) {
      foreach (XView view in args.OldItems) {
        view._parent = null;
        if (addToNative != null) addToNative.Remove(view.NativeView);
        view.OnPropertyChanged("Parent");
      }
    }
    if (args.NewItems != null) {
      foreach (XView view in args.NewItems) {
        if (view._parent != null &&
            XLog.Assert(view._parent != this, "OnChildViewsChanged", "OnChildViewsChanged"))
          view._parent.Remove(view);
        view._parent = this;
        if (addToNative != null) addToNative.Add(view.NativeView, -1);
        view.OnPropertyChanged("Parent");
      }
    }
    ChildViewsChanged?.Invoke(this, args);
    RequiresLayout();
  }

  /// <summary>
  /// A view that is already a child is not added again; the child is returned so that calls can be
  /// chained.
  /// </summary>
  public virtual XView Add(XView child) {
    if (!XLog.Assert(!ChildViews.Contains(child), "Add", "Add")) return child;
    ChildViews.Add(child);
    return child;
  }

  // Adds view from a generic collection.
  public void AddRange(IEnumerable<XView> fromCollection) {
    if (fromCollection == null) return;
    SuspendLayout();
    foreach (XView view in fromCollection) {
      Add(view);
    }
    ResumeLayout();
  }

  public virtual XView Insert(int index, XView child) {
    if (!XLog.Assert(!ChildViews.Contains(child), "Insert", "Insert")) return child;
    ChildViews.Insert(index, child);
    return child;
  }

  /// <summary>
  /// The child must be present; otherwise the assertion fails and nothing is removed.
  /// </summary>
  public virtual void Remove(XView child) {
    if (!XLog.Assert(ChildViews.Contains(child), "Remove", "Remove")) return;
    ChildViews.Remove(child);
  }

  /// <summary>
  /// Does nothing on a view whose child collection was never created, so it does not allocate one.
  /// </summary>
  public virtual void Clear() {
    if (_childViews != null) ChildViews.Clear();
  }

  public virtual bool Contains(XView child) {
    return _childViews != null && _childViews.Contains(child);
  }

  /// <summary>
  /// True when view is this view or one of its descendants.
  /// </summary>
  public bool ViewHierachyContains(XView view) {
    for (XView v = view; v != null; v = v.Parent) {
      if (v == this) return true;
    }
    return false;
  }

  /// <summary>
  /// Compares by reference and gives -1 when the view is null, missing or there are no children.
  /// </summary>
  public int ChildViewIndex(XView view) {
    if (view == null || _childViews == null) return -1;
    for (int i = 0; i < _childViews.Count; i++) {
      if (_childViews[i] == view) return i;
    }
    return -1;
  }

  /// <summary>
  /// Only the outermost call suspends layout; the recursive calls pass false, so the whole subtree
  /// change ends in one layout when ResumeLayout runs. Leaf views get empty child collections
  /// created by the ChildViews read.
  /// </summary>
  public void SetPropertyAllViews(string property, object value, bool requireLayout = true) {
    if (requireLayout) SuspendLayout();
    SetProperty(property, value);
    foreach (var childView in ChildViews) childView.SetPropertyAllViews(property, value, false);
    if (requireLayout) ResumeLayout();
  }

  #endregion // Parent-child relation model

  #region Layout properties

  // WidthFillParent and HeightFillParent define whether the XView fills the width and the height space
  // given to it by its parent. Layout strategies of different parents can act differently upon this setting.

  public bool WidthFillParent { get { return Get(false, "WidthFillParent"); } set { Set(value, "WidthFillParent"); } }
  public bool HeightFillParent { get { return Get(false, "HeightFillParent"); } set { Set(value, "HeightFillParent"); } }

  /// <summary>
  /// True only when both directions fill. The setter suspends layout so that changing both flags
  /// leads to one layout instead of two.
  /// </summary>
  public bool FillParent {
    get { return WidthFillParent && HeightFillParent; }
    set {
      if (WidthFillParent != value || HeightFillParent != value) {
        SuspendLayout();
        WidthFillParent = HeightFillParent = value;
        ResumeLayout();
      }
    }
  }

  /// <summary>
  /// LayoutContent raises the measured content width to at least this value.
  /// </summary>
  public int MinimumContentWidth { get { return Get(0, "MinimumContentWidth"); } set { Set(value, "MinimumContentWidth"); } }

  // The MaximumViewWidth limits the width available to the view when its preferred size is calculated.
  public int MaximumViewWidth { get { return Get(UnconstrainedSize.Width, "MaximumViewWidth"); } set { Set(value, "MaximumViewWidth"); } }

  // Similar to MaximumViewWidth, but in vertical direction.
  public int MaximumViewHeight { get { return Get(UnconstrainedSize.Height, "MaximumViewHeight"); } set { Set(value, "MaximumViewHeight"); } }

  /// <summary>
  /// Kept in a field; LayoutContent raises the measured content height to at least this value, and
  /// the setter requests a layout before notifying.
  /// </summary>
  int _minimumContentHeight;
  public int MinimumContentHeight {
    get { return _minimumContentHeight; }
    set {
      if (_minimumContentHeight != value) {
        _minimumContentHeight = value;
        RequiresLayout();
        NotifyPropertyChanged("MinimumContentHeight");
      }
    }
  }

  // The ViewRect property is always set or get in device pixels.
  bool _inLayout;
  /// <summary>
  /// Location is relative to the parent, as FindLocation adds each view's Location to move points
  /// into its parent's coordinates.
  /// </summary>
  protected Rectangle _viewRect;  // #Rectangle
  /// <summary>
  /// On a new size the content rectangle is rebuilt, SizeChanged is raised and the view redrawn.
  /// When layout is pending or the rectangle changed, the native view gets the rectangle and the
  /// content is laid out while native layout is suspended. Exceptions are logged so ResumeLayout
  /// and flag resets still run, and "ViewRect" is raised only for a real change.
  /// </summary>
  public virtual Rectangle ViewRect {
    get { return _viewRect; }
    set {
      var dimensionChanged = value.Size != _viewRect.Size;
      var changed = value != _viewRect;
      _viewRect = value;
      if (dimensionChanged) {
        RecalcContentRect();
        OnSizeChanged();
        Invalidate();
      }
      // OnSizeChanged sets _needLayout, so a size change always reaches this block.
      if (_needLayout | changed) {  // in layout, NativeView is updated also when size hasn't changed.
        _inLayout = true;
        NativeView.SuspendLayout();
        try {
          NativeView.ViewRect = _viewRect;
          // With zero width or height the content is not laid out, yet the flags below are cleared
          // all the same.
          if (_viewRect.Width > 0) {
            // The content is laid out only when the view has a non-empty size.
            if (_viewRect.Height > 0) LayoutContent(LayoutRect, false);
          }
        } catch (Exception x) {
          XLog.Error(x);
        }
        NativeView.ResumeLayout();
        _inLayout = false;
        _needLayout = false;
        _requiresLayoutCalled = false;
        if (changed) OnPropertyChanged("ViewRect");
      }
    }
  }

  // Setting the location moves the view without changing its size or requiring a new layout.
  public Point Location { get { return _viewRect.Location; }
                          // Only the position moves, so the native view gets the new rectangle but
                          // the content rectangle and layout are left as they are.
                          set { if (_viewRect.Location != value) {
                                  _viewRect.Location = value;
                                  NativeView.ViewRect = _viewRect;
                                  OnPropertyChanged("ViewRect");
                                } } }

  public virtual void OnSizeChanged() {
    SizeChanged?.Invoke(this, new EventArgs());
    _needLayout = true;
  }

  /// <summary>
  /// Three measurement caches: an exact available size, fully unconstrained input, and
  /// unconstrained height keyed by width, where -1 means no entry.
  /// </summary>
  Size _lastAvailableSize;
  Size _lastPreferredSize;
  Size _lastPreferredUnconstrainedSize;
  private int _lastAvailableWidthWithUnconstrainedHeight = -1;
  Size _lastPreferredSizeUnconstrainedHeight;

  // Returns the preferred size of the whole view, including margins, borders and padding, for the given
  // available size. The results are cached until the view requires measuring again.
  public Size GetPreferredSize(Size availableSize) {
    // A non-positive width or height returns Empty without touching the caches. Larger sizes are
    // clamped to MaximumViewWidth and MaximumViewHeight before the cache lookup, so clamped inputs
    // share cache entries.
    if (availableSize.Width <= 0 || availableSize.Height <= 0) return Size.Empty;
    if (availableSize.Width > MaximumViewWidth)
      availableSize.Width = Math.Min(availableSize.Width, MaximumViewWidth);
    if (availableSize.Height > MaximumViewHeight)
      availableSize.Height = Math.Min(availableSize.Height, MaximumViewHeight);
    var unconstrainedSize = IsUnconstrained(availableSize.Width) && IsUnconstrained(availableSize.Height);
    var unconstrainedHeight = !IsUnconstrained(availableSize.Width) && IsUnconstrained(availableSize.Height);
    try {
      // The caches are consulted only while no measuring is pending. An Empty cached size counts
      // as no entry, so a view measuring to Empty is measured on every call.
      if (!_needMeasure) {
        if (unconstrainedSize && !_lastPreferredUnconstrainedSize.IsEmpty)
          return _lastPreferredUnconstrainedSize;
        if (availableSize == _lastAvailableSize && !_lastPreferredSize.IsEmpty)
          return _lastPreferredSize;
        if (unconstrainedHeight && _lastAvailableWidthWithUnconstrainedHeight ==
            availableSize.Width && !_lastPreferredSizeUnconstrainedHeight.IsEmpty)
          return _lastPreferredSizeUnconstrainedHeight;
      }
      // Example: margins Horizontal 8, borders Horizontal 2 and padding Horizontal 4 on a native
      // view without padding support reserve 14; an available width of 200 leaves 186 for the
      // content, and a preferred content width of 100 is returned as 114.
      var rectHorizontalReserved = _deviceMargins.Horizontal + _deviceBorders.Horizontal +
        (NativeView.SupportsPadding ? 0 : _devicePadding.Horizontal);
      var rectVerticalReserved = _deviceMargins.Vertical + _deviceBorders.Vertical +
        (NativeView.SupportsPadding ? 0 : _devicePadding.Vertical);
      var contentRect = new Rectangle(0, 0,
        availableSize.Width - rectHorizontalReserved,
        availableSize.Height - rectVerticalReserved);
      var preferredContentSize = LayoutContent(contentRect, preferredSize: true);
      preferredContentSize.Width += rectHorizontalReserved;
      preferredContentSize.Height += rectVerticalReserved;
      _lastAvailableSize = availableSize;
      _lastPreferredSize = preferredContentSize;
      if (unconstrainedSize) _lastPreferredUnconstrainedSize = preferredContentSize;
      if (unconstrainedHeight) {
        _lastAvailableWidthWithUnconstrainedHeight = availableSize.Width;
        _lastPreferredSizeUnconstrainedHeight = preferredContentSize;
      }
      // Cleared only after success; after an exception the error is logged, Empty is returned and
      // measuring stays pending.
      _needMeasure = false; // Preferred size has been successfully calculated.
      return preferredContentSize;
    } catch (Exception x) {
      XLog.Error(x);
      return Size.Empty;
    }
  }

  /// <summary>
  /// Null means the rectangle is recomputed from the current ViewRect and thicknesses on the next
  /// read.
  /// </summary>
  Rectangle? _contentRect;
  /// <summary>
  /// The rectangle starts after the left and top margins, borders and (without native padding)
  /// padding, in device pixels relative to the view. A view smaller than its reserve, such as width
  /// 10 with a horizontal reserve of 14, gives width -4 before EnsureNonNegativeSize is applied.
  /// </summary>
  public Rectangle ContentRect {
    get {
      if (!_contentRect.HasValue) {
        var supportsPadding = NativeView.SupportsPadding;
        var contentRect = new Rectangle(
          DeviceMargins.Left + DeviceBorders.Left + (supportsPadding ? 0 : DevicePadding.Left),
          DeviceMargins.Top + DeviceBorders.Top + (supportsPadding ? 0 : DevicePadding.Top),
          _viewRect.Width - DeviceMargins.Horizontal - DeviceBorders.Horizontal -
            (supportsPadding ? 0 : DevicePadding.Horizontal),
          _viewRect.Height - DeviceMargins.Vertical - DeviceBorders.Vertical -
            (supportsPadding ? 0 : DevicePadding.Vertical));
        contentRect.EnsureNonNegativeSize();
        _contentRect = contentRect;
      }
      return _contentRect.Value;
    }
    // Lets subclasses set a rectangle directly; the next RecalcContentRect drops it again.
    protected set { _contentRect = value; }
  }

  /// <summary>
  /// Drops the cache and recomputes at once, telling the native view only when the rectangle
  /// changed or when force is set.
  /// </summary>
  void RecalcContentRect(bool force = false) {
    var oldRect = _contentRect;
    _contentRect = null;
    var newRect = ContentRect;
    if (force || newRect != oldRect) NativeView.OnContentRectChanged();
  }

  /// <summary>
  /// Same size as ContentRect but at the origin; this is the rectangle that ViewRect and
  /// PerformLayout pass to LayoutContent.
  /// </summary>
  public Rectangle LayoutRect { get { return new Rectangle(0, 0, ContentRect.Width, ContentRect.Height); } }

  // Returns the content rectangle, in device pixels, that corresponds to the given view size.
  public Rectangle ContentRectFromViewSize(Size size) {
    var supportsPadding = NativeView.SupportsPadding;
    return new Rectangle(
      DeviceMargins.Left + DeviceBorders.Left + (supportsPadding ? 0 : DevicePadding.Left),
      DeviceMargins.Top + DeviceBorders.Top + (supportsPadding ? 0 : DevicePadding.Top),
      size.Width - DeviceMargins.Horizontal - DeviceBorders.Horizontal -
        (supportsPadding ? 0 : DevicePadding.Horizontal),
      size.Height - DeviceMargins.Vertical - DeviceBorders.Vertical -
        (supportsPadding ? 0 : DevicePadding.Vertical));
  }

  /// <summary>
  /// In measuring mode the native view reports a content size that is raised to the minimum width
  /// and height; in layout mode the native side is told about the content rectangle and the given
  /// size is returned. The internal suspend stops RequiresLayout calls made meanwhile from starting
  /// a nested layout, and the internal resume does not start one either.
  /// </summary>
  protected virtual Size LayoutContent(Rectangle availableRect, bool preferredSize) {
    SuspendLayoutInternal();
    Size result;
    if (preferredSize) {
      result = NativeView.GetPreferredContentSize(availableRect.Size);
      if (result.Width < MinimumContentWidth) result.Width = MinimumContentWidth;
      if (result.Height < _minimumContentHeight) result.Height = _minimumContentHeight;
    } else {
      RecalcContentRect(force: true);
      result = availableRect.Size;
    }
    ResumeLayoutInternal();
    return result;
  }

  #region Layout logic

  /// <summary>
  /// Clears the size caches; setting the width key to -1 also retires the unconstrained-height
  /// cache, because GetPreferredSize returns early before any lookup for widths that are not
  /// positive.
  /// </summary>
  public virtual void RequiresLayout() {
    _needMeasure = true;
    _needLayout = true;

    _lastPreferredUnconstrainedSize = Size.Empty;
    _lastPreferredSize = Size.Empty;
    _lastAvailableWidthWithUnconstrainedHeight = -1;

    // Avoids repeated propagation to the parents until the layout has been performed.
    if (_requiresLayoutCalled) return;
    _requiresLayoutCalled = true;

    // Parents are marked only when the direct parent is not already waiting for layout; the layout
    // runs at once unless this view or an ancestor is suspended.
    if (_parent != null && !_parent._needLayout) RequiresLayoutParents();
    if (!LayoutSuspended) PerformLayout();
  }

  // Marks this view and its parents up the hierarchy as requiring measuring and layout.
  protected virtual void RequiresLayoutParents(XView fromChild = null) {
    _needMeasure = true;
    _needLayout = true;

    _lastPreferredSize = Size.Empty;
    _lastPreferredUnconstrainedSize = Size.Empty;
    _lastAvailableWidthWithUnconstrainedHeight = -1;
    _lastPreferredSizeUnconstrainedHeight = Size.Empty;

    if (_parent != null && !_parent._needLayout) _parent.RequiresLayoutParents(fromChild: this);
  }

  // Marks this view and all its child views as requiring measuring and layout.
  public void RequiresLayoutHierachy() {
    _needMeasure = true;
    _needLayout = true;
    _requiresLayoutCalled = false;
    _lastPreferredSize = Size.Empty;
    _lastPreferredUnconstrainedSize = Size.Empty;
    _lastAvailableWidthWithUnconstrainedHeight = -1;
    _lastPreferredSizeUnconstrainedHeight = Size.Empty;
    foreach (var v in ChildViews) v.RequiresLayoutHierachy();
  }

  // When many layout changes happen to a group of views, it is good practise to call SuspendLayout()
  // first and ResumeLayout() on the same view after all changes have been made.
  public void SuspendLayout(string reason = null) { _suspendLayout++; }
  /// <summary>
  /// The internal pair changes the same counter but ResumeLayoutInternal never performs a layout;
  /// LayoutContent uses it.
  /// </summary>
  internal void SuspendLayoutInternal() { _suspendLayout++; }

  /// <summary>
  /// Without a matching SuspendLayout an error is logged and the counter stays at zero; a layout is
  /// then still attempted when nothing in the chain is suspended.
  /// </summary>
  public void ResumeLayout(string reason = null) { if (_suspendLayout > 0) _suspendLayout--; else XLog.Error("Suspend/Resume Layout mismatch.");
    if (!LayoutSuspended) PerformLayout();
   }
  internal void ResumeLayoutInternal() { if (_suspendLayout > 0) _suspendLayout--; else XLog.Error("Suspend/Resume Layout mismatch."); }

  /// <summary>
  /// Suspension is inherited: a suspended ancestor suspends every view below it.
  /// </summary>
  public bool LayoutSuspended { get { return _suspendLayout > 0 || (_parent != null && _parent.LayoutSuspended); } }

  /// <summary>
  /// Sums the counters up to the root. Example: this view 1, its parent 0 and the grandparent 2
  /// give 3.
  /// </summary>
  public int LayoutSuspendedCount { get { var c = 0; var v = this; do { c += v._suspendLayout; v = v._parent; } while (v != null); return c; } }

  /// <summary>
  /// Detached views that are not top level, and calls made during a layout, return at once. When
  /// the parent still needs layout the call is handed to it and returned, so layout starts at the
  /// highest dirty ancestor in the chain.
  /// </summary>
  public void PerformLayout() {
    if (_parent == null && !IsTopTopLevelView) return;
    if (_inLayout) return;
    if (_parent != null && _parent._needLayout) { _parent.PerformLayout(); return; }
    try {
      _inLayout = true;
      LayoutContent(LayoutRect, preferredSize: false);
      _needLayout = false;
      _requiresLayoutCalled = false;
    }
    finally {
      _inLayout = false;
    }
  }

  public bool NeedLayout { get { return _needLayout; } }

  #endregion // Layout logic

  #endregion // Layout properties

  #region Bitmap

  public XBitmap ToBitmap() { return NativeView.ToBitmap(); }

  public Task<XBitmap> ToBitmapAsync() { return NativeView.ToBitmapAsync(); }

  #endregion // Bitmap

  /// <summary>
  /// Views without a parent are not redrawn; otherwise the native invalidation goes through
  /// RunOnUIThread.
  /// </summary>
  public void Invalidate() {
    if (_parent == null) return;
    RunOnUIThread(NativeView.Invalidate);
  }

  #region OnDraw

  /// <summary>
  /// Border outline cache keyed by the rectangle it was built for; the Borders and
  /// BorderCornerRadius setters clear it.
  /// </summary>
  XGraphicsPath _borderPath;
  Rectangle _borderPathRect = Rectangle.Empty;

  // Draws the background (brush, color, or image) and the borders of the view.
  public virtual void OnDraw(XGraphics g) {
    var margins = DeviceMargins;
    var borders = DeviceBorders;
    var borderThickness = borders.All;
    var bgrBrush = BackgroundBrush;
    var viewRect = new Rectangle(0, 0, ViewRect.Width, ViewRect.Height);
    var borderRect = DeviceMargins.DeflateRect(viewRect);

    // The outline is rebuilt only when it was cleared or the border rectangle changed, so a plain
    // redraw reuses it.
    if (_borderPath == null || _borderPathRect != borderRect) {
      _borderPathRect = borderRect;
      if (BorderCornerRadius == 0)
        _borderPath = PathRectangle(borderRect, borderThickness == -1 ? 0 : borderThickness);
      else
        _borderPath = PathRoundedRectangle(borderRect,
          borderThickness == -1 ? 0 : borderThickness, BorderCornerRadius);
    }

    var bgrColor = BackColor;
    if (bgrBrush != null) {
      // Use the brush if it exists.
      g.FillPath(bgrBrush, _borderPath);
    }
    else if (bgrColor.ToArgb() != Color.Transparent.ToArgb()) {
      g.FillPath(bgrColor, _borderPath);
    }

    var bgrImage = BackgroundImage;
    if (bgrImage != null && bgrImage.NativeObject != null) {
      var bgrRect = borderRect.StretchContent(bgrImage.Size, BackgroundImageStretch);
      g.DrawImage(bgrImage, bgrRect);
    }

    if (borderThickness != 0) {
      if (BorderColor.ToArgb() != Color.Transparent.ToArgb()) {
        if (borderThickness == -1) {
          DrawVariableBorders(g, margins, borders);
        } else {
          // Mitre joins with square caps keep the corners of a rectangular border sharp.
          var pen = new XPen(BorderColor, (float)borderThickness);
          pen.LineCap = XLineCap.Square;
          pen.LineJoin = XLineJoin.Mitre; // default: XLineJoin.Round
          g.DrawPath(pen, _borderPath);
        }
      }
    }
  }

  /// <summary>
  /// Each side is drawn as a line placed half its width inside the edge. Example: a top border of 3
  /// gives bth 1, so the line at y1+1 covers y1 to y1+2; a right border of 3 gives brr 1, so the
  /// line at x2-1 covers x2-2 to x2, since x2 is the last pixel inside the margins.
  /// </summary>
  private void DrawVariableBorders(XGraphics g, XThickness margins, XThickness borders) {
    var pen = new XPen(BorderColor);
    pen.LineCap = XLineCap.Square;

    int bl = borders.Left, bt = borders.Top, br = borders.Right, bb = borders.Bottom;
    int blh = bl / 2, bth = bt / 2, brr = (br - 1) / 2, bbr = (bb - 1) / 2;

    int x1 = margins.Left, y1 = margins.Top;
    int x2 = ViewRect.Width - margins.Right - 1;
    int y2 = ViewRect.Height - margins.Bottom - 1;

    if (borders.Top > 0) {
      pen.Width = borders.Top;
      g.DrawLine(pen, x1, y1 + bth, x2 - brr, y1 + bth);
    }
    if (borders.Right > 0) {
      pen.Width = borders.Right;
      g.DrawLine(pen, x2 - brr, y1 + bth, x2 - brr, y2 - bbr);
    }
    if (borders.Bottom > 0) {
      pen.Width = borders.Bottom;
      g.DrawLine(pen, x1, y2 - bbr, x2 - brr, y2 - bbr);
    }
    if (borders.Left > 0) {
      pen.Width = borders.Left;
      g.DrawLine(pen, x1 + blh, y1 + bth, x1 + blh, y2 - bbr);
    }
  }

  /// <summary>
  /// Insets the path by half the pen so the stroke stays inside the rectangle; on Windows the far
  /// side gets one more pixel. Example: pen 3 on Windows over 0 to 100 gives insets 1 and 2, so the
  /// path runs from 1 to 98; elsewhere both insets are 1.5, giving 1.5 to 98.5.
  /// </summary>
  protected XGraphicsPath PathRectangle(Rectangle rc, int penWidth) {
    var border = XView.IsWindows ? 1 : 0;
    float x1inset = (penWidth - border) / 2f;
    float x2inset = (penWidth + border) / 2f;
    var gp = XPlatform.NewGraphicsPath();
    var rcc = new RectangleF(rc.Left + x1inset, rc.Top + x1inset, rc.Right - x2inset - (rc.Left + x1inset), rc.Bottom - x2inset - (rc.Top + x1inset));
    gp.MoveTo(rcc.Left, rcc.Top);
    gp.LineTo(rcc.Right, rcc.Top);
    gp.LineTo(rcc.Right, rcc.Bottom);
    gp.LineTo(rcc.Left, rcc.Bottom);
    gp.LineTo(rcc.Left, rcc.Top);
    return gp;
  }

  /// <summary>
  /// The radius grows by the pen width and d is the arc diameter; the path starts at the middle of
  /// the top edge and runs clockwise through arcs at 270, 0, 90 and 180 degrees. Example: radius 5
  /// with pen 2 gives radius 7 and d 14.
  /// </summary>
  protected XGraphicsPath PathRoundedRectangle(Rectangle rc, int penWidth, int radius) {
    var border = XView.IsWindows ? 1 : 0;
    float x1inset = (penWidth - border) / 2f;
    float x2inset = (penWidth + border) / 2f;
    radius += penWidth;
    int d = radius * 2;

    var gp = XPlatform.NewGraphicsPath();
    var top = rc.Top + x1inset;
    var right = rc.Right - x2inset;
    var bottom = rc.Bottom - x2inset;
    var left = rc.Left + x1inset;
    var centerH = (left + right) / 2;
    // From centerpoint right start clockwise.
    gp.AddLine(centerH, top, right - radius, top);
    gp.ArcTo(right - d, top, d, d, 270, 90);
    gp.ArcTo(right - d, bottom - d, d, d, 0, 90);
    gp.ArcTo(left, bottom - d, d, d, 90, 90);
    gp.ArcTo(left, top, d, d, 180, 90);
    gp.LineTo(centerH, top);
    return gp;
  }

  #endregion // OnDraw

  #region User interface interactions

  public virtual bool PreviewAppKeyEvents { get { return false; } }
  /// <summary>
  /// Chooses between RunOnUIThread and PostToUIThread in NotifyFromNativeView.
  /// </summary>
  public virtual bool CanCancelUIEvent { get { return false; } }

  #region Event Notifications

  /// <summary>
  /// GlobalUIEvent sees every native event first; Notify runs only when no global handler marked it
  /// handled.
  /// </summary>
  public void NotifyFromNativeView(XViewUIEventArgs args) {
    var a = args;
    // When the event cannot be cancelled it is posted to the UI thread, otherwise it is run on it.
    if (!CanCancelUIEvent) {
      PostToUIThread(()=>{
        GlobalUIEvent?.Invoke(this, a);
        if (!a.Handled) Notify(a);
      });
    } else {
      RunOnUIThread(()=>{
        GlobalUIEvent?.Invoke(this, a);
        if (!a.Handled) Notify(a);
      });
    }
  }

  /// <summary>
  /// Runs on the UI thread, reposting itself when called elsewhere. Clicks during a drag are
  /// dropped and a pending ignore flag swallows the next left Click or MouseUp. OnUIEvent then gets
  /// the first chance, then the click, double-click and long-press paths, then UIEvent, and finally
  /// the same args go to the parent, with View reset at each level.
  /// </summary>
  public void Notify(XViewUIEventArgs args) {
    var a = args;
    if (PostIfNotOnUIThread(()=>Notify(a))) return;
    if ((a.EventType == XViewUIEventType.Click) && _dragging) return;
    if (_globalIgnoreNextLeftClick) {
      if ((a.EventType == XViewUIEventType.Click) || (a.EventType == XViewUIEventType.MouseUp)) {
        if (a.Button == XMouseButton.Left) {
          _globalIgnoreNextLeftClick = false;
          a.Handled = true;
          return;
        }
      }
    }
    OnUIEvent(a);
    if (a.Handled) return;
    a.View = this;
    a.HandledChanged = false;
    bool callHandlerOnUIEvent = false;
    if ((a.Button == XMouseButton.None) || (a.Button == XMouseButton.Left)) {
      if (a.EventType == XViewUIEventType.Click) {
        OnClick(a);
        callHandlerOnUIEvent = Click != null;
      } else if (a.EventType == XViewUIEventType.DoubleClick) {
        if (EnableDoubleClick) {
          OnDoubleClick(a);
          callHandlerOnUIEvent = DoubleClick != null;
        }
      } else if (a.EventType == XViewUIEventType.MouseDown) {
        LongPressDetectStart();
      } else if (a.EventType == XViewUIEventType.MouseUp) {
        LongPressDetectCancel();
        if (_globalIgnoreNextLeftClick) {
          if (_globalDelayedResetIgnoreLeftClick == null) {
            _globalDelayedResetIgnoreLeftClick = new XDelayedTask(()=>_globalIgnoreNextLeftClick = false, 200/*amount of time for event circulation*/, false, true);
          }
          _globalDelayedResetIgnoreLeftClick.Start();
        }
      } else if (a.EventType == XViewUIEventType.Cancel) {
        LongPressDetectCancel();
        _globalIgnoreNextLeftClick = false;
      }
    } else if (a.Button == XMouseButton.Right) {
      if (a.EventType == XViewUIEventType.RightClickLongPress) {
        OnRightClickLongPress(a);
        callHandlerOnUIEvent = RightClickLongPress != null;
      } else if (a.EventType == XViewUIEventType.MouseUp && !GlobalIsDragging) {
        // A right button release is notified as a RightClickLongPress event.
        NotifyRightClickLongPress();
        a.Handled = true;
      } else if (a.EventType == XViewUIEventType.Click) {
        a.Handled = true;
        return;
      }
    }
    if (a.EventType == XViewUIEventType.MouseDown) {
      _mouseDownButton = a.Button;
      _mouseDownLocation = FindLocation(a.OriginatingView, a.Location);
    }
    // When a Click, DoubleClick or RightClickLongPress handler exists, the event stops here unless
    // HandledChanged is true and Handled is false, meaning the handler explicitly left it
    // unhandled.
    if (callHandlerOnUIEvent) {
      if ((!a.HandledChanged) || a.Handled) {
        a.Handled = true; return;
      }
    }
    UIEvent?.Invoke(this, a);
    if (a.Handled) return;

    // Unhandled events are passed up to the parent view.
    if (_parent != null) _parent.Notify(a);
  }

  /// <summary>
  /// Shared by all views, so one long-press timer runs at a time; a timer starts only when
  /// AssignTrue returns true.
  /// </summary>
  static XSafeFlag _globalDelayedLongPressStarted = new XSafeFlag();
  /// <summary>
  /// Set after a long press so that the release of that press is not taken as a click; Notify
  /// clears it on the next left Click or MouseUp or a Cancel, and a delayed task clears it 200 ms
  /// after a MouseUp.
  /// </summary>
  static bool _globalIgnoreNextLeftClick;
  static XDelayedTask _globalDelayedResetIgnoreLeftClick;
  XDelayedTask _delayedLongPressDetected;
  public bool EnableLongPressDetection;
  /// <summary>
  /// Milliseconds a press must last before LongPressDetected runs.
  /// </summary>
  private int _longPressDelayMillis = 1000;

  /// <summary>
  /// Runs on MouseDown of the left or no button, only when EnableLongPressDetection is set; the
  /// delayed task is created once per view and reused.
  /// </summary>
  void LongPressDetectStart() {
    if (EnableLongPressDetection && _globalDelayedLongPressStarted.AssignTrue()) {
      if (_delayedLongPressDetected == null) {
        _delayedLongPressDetected = new XDelayedTask(LongPressDetected,
          _longPressDelayMillis, true/* start delayed */, true/* run on UI thread */);
      }
      _delayedLongPressDetected.Start();
    }
  }

  /// <summary>
  /// Clearing the shared flag also makes a LongPressDetected call that was already due return
  /// early.
  /// </summary>
  void LongPressDetectCancel() {
    if (_delayedLongPressDetected != null && _delayedLongPressDetected.IsRunPending)
      _delayedLongPressDetected?.Cancel();
    _globalDelayedLongPressStarted.AssignFalse();
  }

  /// <summary>
  /// Checks the shared flag again, since a cancel may have come between the timer firing and this
  /// call. Nothing happens during a drag; otherwise the ignore flag is set, a Cancel event goes to
  /// this view and then a RightClickLongPress is raised.
  /// </summary>
  void LongPressDetected() {
    if (!_globalDelayedLongPressStarted.IsTrue()) return;  // the long press was cancelled meanwhile.
    _delayedLongPressDetected?.Cancel();
    _globalDelayedLongPressStarted.AssignFalse();
    if (XView.GlobalIsDragging) return;
    _globalIgnoreNextLeftClick = true;
    Notify(new XViewUIEventArgs(this, XViewUIEventType.Cancel));
    NotifyRightClickLongPress();
  }

  /// <summary>
  /// The event carries the right button and the last mouse-down location, and goes through Notify,
  /// so it reaches OnRightClickLongPress and bubbles when unhandled.
  /// </summary>
  protected void NotifyRightClickLongPress() {
    XViewUIEventArgs a = new XViewUIEventArgs(this, XViewUIEventType.RightClickLongPress, XMouseButton.Right,
       _mouseDownLocation);
    Notify(a);
  }

  /// <summary>
  /// Drag detection runs before key handling; overrides must call this base to keep drag and key
  /// events working.
  /// </summary>
  protected virtual void OnUIEvent(XViewUIEventArgs args) {
    if (EnableDragEvents) OnDragEvent(args);
    if (args.EventType == XViewUIEventType.KeyDown) OnKeyDown(args);
    else if (args.EventType == XViewUIEventType.KeyUp) OnKeyUp(args);
  }

  protected virtual void OnClick(XViewUIEventArgs args) { Click?.Invoke(this, args); }
  protected virtual void OnDoubleClick(XViewUIEventArgs args) {
    XLog.Assert(EnableDoubleClick, "OnDoubleClick", "OnDoubleClick");
    DoubleClick?.Invoke(this, args);
  }
  protected virtual void OnRightClickLongPress(XViewUIEventArgs args) { RightClickLongPress?.Invoke(this, args); }

  protected virtual void OnKeyDown(XViewUIEventArgs args) { }
  protected virtual void OnKeyUp(XViewUIEventArgs args) { }

  /// <summary>
  /// False by default, in which case Notify ignores DoubleClick events.
  /// </summary>
  public bool EnableDoubleClick { get; set; }

  #endregion // Event Notifications

  // Drag events are detected from the MouseDown, MouseMove, and MouseUp events. Dragging starts when
  // the mouse moves with the left button down further than the drag start threshold from the
  // mouse down location, and ends at the MouseUp.

  public bool EnableDragEvents { get; set; }

  bool _mouseDown;
  XMouseButton _mouseDownButton, _dragStartButton;
  private Point _mouseDownLocation = Point.Empty;
  Point _dragStartLocation = Point.Empty;
  bool _dragging;

  /// <summary>
  /// Example with threshold T: left MouseDown at (10,10), then a move to (11+T,10) starts a drag;
  /// later moves raise DragMove with velocity updates and MouseUp raises DragEnd. Other buttons
  /// never start a drag here.
  /// </summary>
  private void OnDragEvent(XViewUIEventArgs args) {
    if (!EnableDragEvents) return;
    if (args.EventType == XViewUIEventType.MouseDown) {
      _mouseDown = true;
      _mouseDownButton = args.Button;
      _mouseDownLocation = FindLocation(args.OriginatingView, args.Location);
      return;
    }
    if (args.EventType == XViewUIEventType.MouseMove) {
      if (_mouseDown && _mouseDownButton == XMouseButton.Left) {
        if (!_dragging) {
          var location = FindLocation(args.OriginatingView, args.Location);
          if (Math.Abs(location.X - _mouseDownLocation.X) > XPlatform.NativeViews.DragStartThreshold
              || Math.Abs(location.Y - _mouseDownLocation.Y) > XPlatform.NativeViews.DragStartThreshold) {
            // The current point is passed as both location and drag start, so drags are measured
            // from where the threshold was crossed, not from the mouse-down point.
            StartDragging(this, _mouseDownButton, location, location);
            args.Handled = true;
          }
        } /* _dragging */ else {
          Point pt = FindLocation(args.OriginatingView, args.Location);

          VelocityUpdate(pt);
          Notify(new XViewUIEventArgs(this, XViewUIEventType.DragMove, _dragStartButton, pt,
            _dragStartLocation));
          args.Handled = true;
        }
      }
    } else if (args.EventType == XViewUIEventType.MouseUp) {
      _mouseDown = false;
      _mouseDownButton = XMouseButton.None;
      if (_dragging) {
        Point pt = FindLocation(args.OriginatingView, args.Location);
        VelocityUpdate(pt);
        _dragging = false;
        GlobalIsDragging = false;
        Notify(new XViewUIEventArgs(this, XViewUIEventType.DragEnd, _dragStartButton, pt,
          _dragStartLocation));
      }
    }
  }

  /// <summary>
  /// Cancels any pending long press and restarts velocity tracking before setting the drag state,
  /// then raises DragStart through Notify so it can bubble.
  /// </summary>
  protected void StartDragging(XView draggingView, XMouseButton btn, Point loc, Point dragStartLocation) {
    LongPressDetectCancel();
    VelocityInit(loc);
    _dragging = true;
    GlobalIsDragging = true;
    _dragStartButton = btn;
    _dragStartLocation = dragStartLocation;
    _mouseDown = true;
    _mouseDownButton = btn;
    _mouseDownLocation = loc;
    Notify(new XViewUIEventArgs(draggingView, XViewUIEventType.DragStart,
      _dragStartButton, loc, _dragStartLocation));
  }

  /// <summary>
  /// Does nothing when no drag is running; the DragEnd it raises uses the last tracked mouse
  /// position, which is shared by all views.
  /// </summary>
  protected void CancelDragging() {
    if (_dragging) {
      _mouseDown = false;
      _mouseDownButton = XMouseButton.None;
      _dragging = false;
      GlobalIsDragging = false;
      Notify(new XViewUIEventArgs(this, XViewUIEventType.DragEnd, _dragStartButton, _lastMouseMoveLocation,
       _dragStartLocation));
    }
  }

  /// <summary>
  /// One flag for the whole application; while set, long presses are not reported and a
  /// right-button MouseUp is not turned into RightClickLongPress.
  /// </summary>
  public static bool GlobalIsDragging { get; private set; }

  // Converts a point relative to the given view into a point relative to this view, by adding the
  // locations of the view and its parents up to this view.
  public Point FindLocation(XView view, Point point) {
    Point pt = point;
    while (view != this && view != null) {
      pt.Offset(view.Location);
      view = view.Parent;
    }
    return pt;
  }
  protected bool IsMouseDown { get { return _mouseDown; } }

  // Average drag velocities, in pixels per second, over the recent mouse moves.
  public static int DragVelocityX {
    get {
      if (VelocityXHistory == null) return 0;
      int n = 0;
      float sum = 0;
      for (int i = 0; i < 10; i++) {
        var v = VelocityXHistory[i];
        if (v < -1 || v > 1) {
          sum += v;
          n++;
        }
      }
      if (n == 0) return 0;
      return (int)(sum / n);
    }
  }

  public static int DragVelocityY {
    get {
      if (VelocityYHistory == null) return 0;
      int n = 0;
      float sum = 0;
      for (int i = 0; i < 10; i++) {
        var v = VelocityYHistory[i];
        if (v < -1 || v > 1) {
          sum += v;
          n++;
        }
      }
      if (n == 0) return 0;
      return (int)(sum / n);
    }
  }

  /// <summary>
  /// Ten slots each, newest first; created by the first VelocityInit and zeroed on every drag
  /// start.
  /// </summary>
  static float[] VelocityXHistory;
  static float[] VelocityYHistory;

  static Point _lastMouseMoveLocation = Point.Empty;
  static long _lastMouseMoveTime;

  /// <summary>
  /// Time is kept in milliseconds: a DateTime tick is 100 ns, so Ticks / 10000 gives milliseconds.
  /// </summary>
  static void VelocityInit(Point pt) {
    if (VelocityXHistory == null) {
      VelocityXHistory = new float[10];
      VelocityYHistory = new float[10];
    }
    for (int i = 0; i < 10; i++) {
      VelocityXHistory[i] = 0;
      VelocityYHistory[i] = 0;
    }
    _lastMouseMoveLocation = pt;
    _lastMouseMoveTime = DateTime.UtcNow.Ticks / 10000;
  }

  /// <summary>
  /// Example: a move of 20 pixels in 40 ms stores 20 / 40 * 1000 = 500 pixels per second. A gap of
  /// zero counts as 1 ms, and a gap over 300 ms restarts the history instead of recording an
  /// outlier.
  /// </summary>
  static void VelocityUpdate(Point pt) {
    long time = DateTime.UtcNow.Ticks / 10000;
    float timeDiff = time - _lastMouseMoveTime;
    if (timeDiff <= 0) timeDiff = 1;
    if (timeDiff > 300) {
      VelocityInit(pt);
      return;
    }
    var currentVelocity = (float)((pt.X - _lastMouseMoveLocation.X) / timeDiff * 1000);
    for (int i = (int)(10 - 1); i > 0; i--) {
      VelocityXHistory[i] = VelocityXHistory[i - 1];
    }
    VelocityXHistory[0] = currentVelocity;
    currentVelocity = (float)((pt.Y - _lastMouseMoveLocation.Y) / timeDiff * 1000);
    for (int i = (int)(10 - 1); i > 0; i--) {
      VelocityYHistory[i] = VelocityYHistory[i - 1];
    }
    VelocityYHistory[0] = currentVelocity;
    _lastMouseMoveLocation = pt;
    _lastMouseMoveTime = time;
  }
  #endregion // User interface interactions

  #region Logging

  // DebugText returns the Text of the view shortened and quoted for logging.
  public string DebugText { get { return DebugLongText(Text); } }
  /// <summary>
  /// Example: a 60-character text keeps its first 47 characters plus "...", 50 in total; line
  /// breaks become '|' and the result is quoted, with null shown as '(null)'.
  /// </summary>
  public static string DebugLongText(string text, int maximumLen = 50) {
    if (text == null) text = "(null)";
    if (text.Length > maximumLen) text = text.Substring(0, maximumLen-3) + "...";
    if (text.Contains("\r") || text.Contains("\n")) text = text.Replace("\r", "|").Replace("\n", "|");
    return "'" + text + "'";
  }

  #endregion // Logging

  #region CompareTo

  /// <summary>
  /// Uses culture-sensitive string comparison of Text; a null other compares Text with null, which
  /// orders this view after it.
  /// </summary>
  public virtual int CompareTo(XView other) {
    return Text.CompareTo(other?.Text);
  }

  #endregion // CompareTo
}
}

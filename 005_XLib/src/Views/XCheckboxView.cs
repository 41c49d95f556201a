/*
 * A checkbox view whose Checked value lives in the named property store. A change to Checked
 * reaches OnPropertyChanged, which raises CheckedChanged before the base handling runs, and the
 * native control is created on first access to NativeView.
 */
using System;

using XLib.Native.Views;


namespace XLib.Views;


public class XCheckboxView: XView
{
    public XCheckboxView(): this(null, "")
    {
    }

    public XCheckboxView(string text): this(null, text)
    {
    }

    public XCheckboxView(string name, string text): base(name)
    {
        Text = text;
        Checked = false;
    }

    public override INativeView NativeView =>
        // Lazy instantiation of the native view.
        _nativeCheckboxView ??= XPlatform.NativeViews.CreateCheckboxView(this);

    /// <summary>
    /// This reads through NativeView, so it also creates the native control if needed.
    /// </summary>
    protected INativeCheckboxView NativeCheckboxView => (INativeCheckboxView)NativeView;

    public bool Checked { get => BoolProperty("Checked"); set => SetProperty("Checked", value); }

    public event EventHandler<EventArgs> CheckedChanged;

    /// <summary>
    /// Ties Checked to the named property of another object through the base binding support.
    /// </summary>
    public void BindCheckedTo(XObject itemToBindTo, string nameOfPropertyToBindTo)
    {
        BindToSource("Checked", itemToBindTo, nameOfPropertyToBindTo);
    }

    protected override void OnPropertyChanged(string name)
    {
        switch (name) {
            case "Checked":
                OnCheckedChanged();
                break;
        }

        base.OnPropertyChanged(name);
    }

    protected virtual void OnCheckedChanged()
    {
        // Raise the CheckedChanged event.
        CheckedChanged?.Invoke(this, EventArgs.Empty);
    }

    private INativeCheckboxView _nativeCheckboxView;
}

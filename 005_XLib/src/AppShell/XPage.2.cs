namespace XLib.AppShell;

/// <summary>
/// Provide an XAppShell page.
/// </summary>
public class XPage : XLib.Views.XContentView {
	/// <summary>
	/// Empty hooks, so subclasses override only the ones they need.
	/// </summary>
	public virtual void OnAppearing() { }
	public virtual void OnDisappearing() { }
}

using XLib.Views;
using XLib.Drawing;

namespace XLib.AppShell;

/// <summary>
/// Base class for pages. Typically you will instance a XPage for each page and use this instance to push the page to the screenstack.
/// Generally it makes no sense to create derived classes from XPage unless there is the need for getting notified when OnAppearing or OnDisappearing happens, for the same reason it makes no sense to implement a XPageController.
/// so best to create for each page a XPage instance and a XPageModel that does all the magic.
/// </summary>
public class XPage : XContentView
{
	public virtual void OnAppearing()
	{
	}

	public virtual void OnDisappearing()
	{
	}
}

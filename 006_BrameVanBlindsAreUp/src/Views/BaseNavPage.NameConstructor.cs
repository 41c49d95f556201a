/*
 * Adds a constructor that passes a page name and view model straight to the base page class.
 */
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views;

namespace BrameVan.BlindsAreUp.Views
{
	public abstract partial class BaseNavPage : XPageBaseView
	{
		public BaseNavPage(string name, XPagesViewModel controlsViewModel)
			: base(name, controlsViewModel)
		{
		}
	}
}

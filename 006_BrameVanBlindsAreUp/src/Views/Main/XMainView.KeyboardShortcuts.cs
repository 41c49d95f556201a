/*
 * Adds two keyboard shortcuts to the main view. On key-down, Ctrl+PageUp selects the nav bar's
 * previous tab and Ctrl+PageDown its next tab, and either one marks the event handled. Other keys
 * are left as the base class handled them.
 */
using System;
using System.Drawing;
using System.ComponentModel;

using XLib;
using XLib.Views;
using XLib.Drawing;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages;
using BrameVan.BlindsAreUp.Views.BlindsDisplay;
using BrameVan.BlindsAreUp.Views.Main.NavBar;


namespace BrameVan.BlindsAreUp.Views.Main
{
	public partial class XMainView : XTableLayoutView
	{
        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            // The base handler runs before the shortcut check, so these keys still switch tabs
            // whatever the base class did with them.
            base.OnUIEvent(e);

            if(e.EventType == XViewUIEventType.KeyDown)
            {
                if(e.Key == XKeys.Control.Combine(XKeys.PageUp))
                {
                    AppNavBar.SelectPreviousTab();
                    e.Handled = true;
                }
                else if(e.Key == XKeys.Control.Combine(XKeys.PageDown))
                {
                    AppNavBar.SelectNextTab();
                    e.Handled = true;
                }
            }
        }
    }
}

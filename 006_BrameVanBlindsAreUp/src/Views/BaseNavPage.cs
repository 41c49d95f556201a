/*
 * Abstract partial base for navigation pages; its constructor passes the page type and view model
 * unchanged to XPageBaseView.
 */
using System.Runtime.CompilerServices;

using XLib;
using BrameVan.BlindsAreUp.ViewModels;


namespace BrameVan.BlindsAreUp.Views;

public abstract partial class BaseNavPage : XPageBaseView {


    public BaseNavPage (XPageViewType pageType, XPagesViewModel theXPagesViewModel) 
        : base (pageType, theXPagesViewModel) {
    } // Constructor

}

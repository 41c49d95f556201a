/*
 * Abstract base for one sidebar entry. Its position, line count and max font size are stored as
 * observable properties, so SidebarView can resize rows and bound text views can resize text.
 * Subclasses fill in Update, which UpdateDelayed runs on the UI thread 50 ms after it is called.
 * They also fill in OnMaxFontSizeChanged, which is bound to MaxFontSize in the constructor, along
 * with OnThemeColorsChanged and OnComponentClicked. Clicks reach OnComponentClicked only while the
 * blinds model's TapSidebarToViewSettings is on.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using XLib;
using XLib.Drawing;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;


namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars
{
    /// <summary>
    /// Tells the trimmer to keep public constructors on this type, because SidebarManager creates
    /// components through Activator.CreateInstance.
    /// </summary>
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)]
    public abstract class SidebarComponent : XTableLayoutView
    {
        public readonly SidebarComponentType SidebarComponentType;

        public SidebarComponent (SidebarComponentType sidebarComponentType, XPagesViewModel controlsViewModel)
        {
            SidebarComponentType = sidebarComponentType;
            _controlsViewModel = controlsViewModel;

            FillParent = true;
            SidebarPosition = SidebarPosition.None;
            // One line by default; SidebarView sizes this component's row as LineCount divided by
            // the total over all visible components.
            LineCount = 1;
            MaxFontSize = XFont.DefaultFont.Size*2;

            // No separator by default; subclasses can enable it through the protected setter.
            // SidebarView still drops it for the first visible row.
            BorderAbove = false;
            // When true, this component being visible is enough to make its SidebarView show.
            EnablesSidebarVisibility = true;

            // Calls OnMaxFontSizeChanged whenever MaxFontSize is set, including when SidebarView
            // pushes a new cap.
            Bind("MaxFontSize", OnMaxFontSizeChanged);
        }


        public SidebarPosition SidebarPosition
        {
            get
            {
                return Get(SidebarPosition.None, "SidebarPosition");
            }
            set
            {
                Set(value, "SidebarPosition");
            }
        }

        public Int32 LineCount
        {
            get
            {
                return GetInt(0, "LineCount");
            }
            set
            {
                Set(value, "LineCount");
            }
        }


        public Single MaxFontSize
        {
            get
            {
                return GetFloat(0, "MaxFontSize");
            }
            set
            {
                Set(value, "MaxFontSize");
            }
        }


        public Boolean BorderAbove { get; protected set; }

        public Boolean EnablesSidebarVisibility { get; set; }

        public virtual void OnThemeColorsChanged ()
        {
            SetPropertyAllViews("ForeColor", Theme.BlindsDisplayLabelColor);
            BorderColor = Theme.MainBorderColor;
        }


        protected XPagesViewModel _controlsViewModel;

        protected XBlindsModel _blindsModel
        {
            get
            {
                // Read through the view model on every access instead of being cached.
                return _controlsViewModel.BlindsModel;
            }
        }

        private XDelayedTask _delayedUpdate;
        protected void UpdateDelayed ()
        {
            if (_delayedUpdate == null)
            {
                _delayedUpdate = new XDelayedTask(action: Update, delay: 50, runOnUIThread: true);
            }
            _delayedUpdate.Start();
        }
        protected virtual void Update ()
        {
        }

        protected virtual void OnMaxFontSizeChanged ()
        {
        }

        public override Boolean CanCancelUIEvent
        {
            get
            {
                return true;
            }
        }
        protected override void OnUIEvent (XViewUIEventArgs e)
        {
            // Only clicks are routed, and only while the setting is on. The event is marked
            // handled only when the subclass returns true, and the base handler runs either way.
            if ((e.EventType == XViewUIEventType.Click) && _blindsModel.TapSidebarToViewSettings)
            {
                if (OnComponentClicked())
                    e.Handled = true;
            }

            base.OnUIEvent(e);
        }

        protected virtual Boolean OnComponentClicked ()
        {
            return false;
        }


        protected XAutoSizeTextView NewAutoSizeTextView (String text = null)
        {
            var view = new XAutoSizeTextView(text);
            // The text view's MaxFontSize follows this component's value, so a new cap from
            // SidebarView reaches the text.
            view.BindToSource("MaxFontSize", this, "MaxFontSize");
            return view;
        }

        protected SidebarView ParentSidebar
        {
            get
            {
                // Null when the component is not currently inside a SidebarView.
                return Parent as SidebarView;
            }
        }
    }
}

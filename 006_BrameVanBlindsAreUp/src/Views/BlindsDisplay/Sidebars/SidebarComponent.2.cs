using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplay.Sidebars
{
	/// <summary>
	/// An XTableLayoutView that displays a single Sidebar Component on the BlindsDisplay Screen. 
	/// This is the base class for all Sidebar Components that will be added as child views to the SidebarView.
	/// </summary>
	public abstract partial class SidebarComponent : XTableLayoutView
	{
		protected XBlindsModel _blindsModel => _controlsViewModel.BlindsModel;

		public SidebarComponent(SidebarComponentType sidebarComponentType, XPagesViewModel controlsViewModel)
		{
			SidebarComponentType = sidebarComponentType;

			_controlsViewModel = controlsViewModel;

			FillParent = true;
			SidebarPosition = SidebarPosition.None;
			LineCount = 1;
			// Default cap of twice the default font size; the parent SidebarView replaces it from
			// its height once sized.
			MaxFontSize = XFont.DefaultFont.Size * 2;
			BorderAbove = false;
			EnablesSidebarVisibility = true;

			// The false argument means the handler is not run now, only on later changes, so
			// subclasses see no call before their own constructor finishes.
			Bind(nameof(MaxFontSize), OnMaxFontSizeChanged, false);
		}

		public SidebarPosition SidebarPosition
		{
			get { return Get(SidebarPosition.None)!; }
			set { Set(value); }
		}

		public int LineCount
		{
			get { return GetInt(0); }
			set { Set(value); }
		}

		public float MaxFontSize
		{
			get { return GetFloat(0); }
			set { Set(value); }
		}

		public virtual void OnThemeColorsChanged()
		{
			SetPropertyAllViews(nameof(ForeColor), Theme.BlindsDisplayLabelColor);
			BorderColor = Theme.MainBorderColor;
		}

		protected void UpdateDelayed()
		{
			// One delayed task is reused, so a burst of calls within 50 ms collapses into a single
			// Update.
			if (_delayedUpdate == null)
				_delayedUpdate = new XDelayedTask(Update, 50);

			_delayedUpdate.Start();
		}

		protected virtual void Update()
		{
		}

		protected virtual void OnMaxFontSizeChanged()
		{
		}

		protected override void OnUIEvent(XViewUIEventArgs e)
		{
			if (e.EventType == XViewUIEventType.Tap)
			{
				// Taps only reach OnComponentClicked when the model enables tap-to-settings;
				// otherwise the event goes straight to the base handler.
				if (_blindsModel.TapSidebarToViewSettings)
				{
					if (OnComponentClicked())
						e.Handled = true;
				}
			}

			base.OnUIEvent(e);
		}

		/// <summary>
		/// Override this to indicate that you've handled a click to a SidebarComponent
		/// eg the Clock sidebar component handles opening settings
		/// </summary>
		protected virtual bool OnComponentClicked()
		{
			return false;
		}

		protected XAutoSizeTextView NewAutoSizeTextView(string text = null)
		{
			var tv = new XAutoSizeTextView(text);
			// Each text view follows this component's MaxFontSize, so a sidebar resize rescales
			// every bound label.
			tv.BindToSource(nameof(XAutoSizeTextView.MaxFontSize), this, nameof(MaxFontSize));

			return tv;
		}

		/// <summary>
		/// The parent sidebar (left or right) depending on where this component is displayed
		/// </summary>
		protected SidebarView? ParentSidebar
		{
			get { return Parent as SidebarView; }
		}
	}
}

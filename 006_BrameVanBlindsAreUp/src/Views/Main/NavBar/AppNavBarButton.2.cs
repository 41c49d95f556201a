/*
 * A nav bar tab button whose text, tab and starting page come from a config entry. Its borders
 * depend on orientation and on whether it is first, and its colours depend on selection; the
 * bindings re-run these updates when the properties change. Measuring always reports at least two
 * lines of the button font in height.
 */
using System;
using System.Linq;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp;

namespace BrameVan.BlindsAreUp.Views.Main.NavBar
	{
	public partial class AppNavBarButton : XTextView2
		{
		/// <summary>
		/// ButtonHeight is the measured height of two lines in the bold font at 90% of the default
		/// font size.
		/// </summary>
		static AppNavBarButton()
			{
			var font = new XFont( XFont.DefaultFont, XPlatform.DefaultFontSize * 0.9f );
			font.Bold = true;

			NormalBackgroundColor = XUtils.Darken( Color.DimGray, 0.45 );
			NormalTextColor = Color.LightGray;
			SelectedBackgroundColor = Theme.ControlsBackColor;
			SelectedTextColor = Color.Black;
			ButtonHeight = XPlatform.MeasureText( font, "line1\nline2" ).Height;
			}

		public AppNavBarButton( AppNavBarButtonConfig config, Action<AppNavBarButton> onClick ) : base( "", false )
			{
			Name = config.Text;
			Font = new XFont( XFont.DefaultFont, XPlatform.DefaultFontSize * 0.9f );
			Font.Bold = true;
			Padding = new XThickness( 10, 6 );
			TextAlign = XContentAlignment.MiddleCenter;

			Text = config.Text;
			TabSelection = config.TabSelection;
			PageStartingScreen = config.RootPageType;

			FillParent = true;
			// AutoSizeMaxFontSize is set to the font's starting size.
			AutoSizeMaxFontSize = Font.Size;
			AutoSize = true;
			OmitTopSpace = true;
			OmitDescentSpace = true;

			if( onClick != null )
				{
				// The handler receives this button so the nav bar can read its TabSelection.
				this.Click += ( s, e ) =>
					{
					onClick( this );
					};
				}
			// Borders depend on both properties, so either change re-runs the same update.
			Bind( "IsFirstButton", OnOrientationChanged );
			Bind( "Orientation", OnOrientationChanged );
			Bind( "IsSelected", UpdateColors );
			}

		public bool IsFirstButton
			{
			get { return GetBool( false ); }
			set { Set( value ); }
			}

		public XOrientation Orientation
			{
			get { return Get( XOrientation.Horizontal ); }
			set { Set( value ); }
			}

		public bool IsSelected
			{
			get { return GetBool(); }
			set { Set( value ); }
			}


		protected override Size LayoutContent( Rectangle layoutRect, bool measureOnly )
			{
			// Measuring starts from, and is raised to, ButtonHeight, so one-line labels are as
			// tall as two-line ones and buttons line up.
			if( measureOnly )
				layoutRect.Height = ButtonHeight;

			var rv = base.LayoutContent( layoutRect, measureOnly );

			if( measureOnly )
				rv.Height = Math.Max( rv.Height, ButtonHeight );

			return rv;
			}

		//********
		// Helpers
		//********
		private void OnOrientationChanged()
			{
			if( this.Orientation == XOrientation.Horizontal )
				{
				Borders = new XThickness( 0, 0, 1, 0 );
				}
			else
				{
				// In a vertical stack only the first button gets the second thickness value of 1;
				// every button gets the fourth.
				Borders = new XThickness( 0, this.IsFirstButton ? 1 : 0, 0, 1 );
				}
			}

		private void UpdateColors()
			{
			if( this.IsSelected )
				{
				// The border takes the background colour, so a selected button shows no separate
				// edge.
				BorderColor = SelectedBackgroundColor;
				BackColor = SelectedBackgroundColor;
				ForeColor = SelectedTextColor;
				}
			else
				{
				BorderColor = Theme.MainBorderColor;
				BackColor = NormalBackgroundColor;
				ForeColor = NormalTextColor;
				}
			}
		}
	}

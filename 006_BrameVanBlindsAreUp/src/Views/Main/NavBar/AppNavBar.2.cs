/*
 * Lays out the app's tab buttons in a table, as one row when horizontal or one column under a
 * title spacer when vertical. The buttons are made once from the nav config and reused each time
 * the orientation changes and the table is refilled. A click only selects; the SelectedTab
 * property is what all buttons' highlight follows. Entries whose TabSelection is None are not
 * selectable and take a different column width or row height.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp;
using Oakplay;
using Oakplay.Mobile.WebUI;
using XPokerRef;
using BrameVan.BlindsAreUp.Models;



namespace BrameVan.BlindsAreUp.Views.Main.NavBar
	{
	public partial class AppNavBar : XTableLayoutView
		{
		/// <summary>
		/// Buttons must exist before the bindings, because the Orientation handler places them.
		/// </summary>
		public AppNavBar() : base( "AppNavBar" )
			{
			BackColor = AppNavBarButton.NormalBackgroundColor;
			ForeColor = AppNavBarButton.NormalTextColor;
			InitButtons();
			Bind( "Orientation", PopulateNavBar );
			Bind( "SelectedTab", OnSelectedTabChanged );
			SelectedTab = AppNavBarTab.Home;
			Instance = this;
			}


		//********
		// Public
		//********
		public XOrientation Orientation
			{
			get { return Get( XOrientation.Horizontal ); }
			set { Set( value ); }
			}

		public AppNavBarTab SelectedTab
			{
			get { return Get( AppNavBarTab.None ); }
			set { Set( value ); }
			}

		/// <summary>
		/// Write-only; holds the most recently constructed nav bar.
		/// </summary>
		static AppNavBar Instance
			{
			set { _instance = value; }
			}

		public bool SelectPreviousTab()
			{
			var selectedIndex = _tabButtons.FindIndex( btn => btn.IsSelected );
			// No highlighted button fails the assert and returns false.
			if( XLog.Assert( selectedIndex != -1 ) == false )
				return false;

			// Walks backwards past None entries; at the first selectable tab there is nothing to
			// move to, so it returns false without wrapping.
			for( var i = selectedIndex - 1; i >= 0; i-- )
				{
				var tab = _tabButtons[i].TabSelection;
				if( tab != AppNavBarTab.None )
					{
					SelectedTab = tab;
					return true;
					}
				}

			return false;
			}

		public bool SelectNextTab()
			{
			var selectedIndex = _tabButtons.FindIndex( btn => btn.IsSelected );
			if( XLog.Assert( selectedIndex != -1 ) == false )
				return false;

			// Mirror of SelectPreviousTab, moving right and stopping without wrap at the last
			// button.
			for( var i = selectedIndex + 1; i < _tabButtonsCount; i++ )
				{
				var tab = _tabButtons[i].TabSelection;
				if( tab != AppNavBarTab.None )
					{
					SelectedTab = tab;
					return true;
					}
				}

			return false;
			}


		//********
		// Helpers
		//********
		void InitButtons()
			{
			_titleSpacer = Theme2.PageTitle( "" );
			_titleSpacer.BackColor = AppNavBarButton.NormalBackgroundColor;

			_tabButtons = new List<AppNavBarButton>();
			foreach( var config in AppNavConfig.CurrentNavBarButtons )
				{
				_tabButtons.Add( new AppNavBarButton( config, OnTabButtonClicked ) );
				}
			_tabButtonsCount = _tabButtons.Count;
			}

		void PopulateNavBar()
			{
			SuspendLayout();
			var padding = new XThickness( 10, 6 );

			// Clear drops the previous cells, so the same buttons can be placed again in the new
			// shape.
			Clear();
			if( Orientation == XOrientation.Horizontal )
				{
				// Phones with more than seven buttons get 6 instead of 10 side padding so the row
				// fits.
				if( XPlatform.UserInterfaceIdiom == XUserInterfaceIdiom.Phone && _tabButtons.Count > 7 )
					{
					padding = new XThickness( 6, 6 );
					}
				for( int i = 0; i < _tabButtonsCount; i++ )
					{
					SetCellView( 0, i, _tabButtons[i] );
					_tabButtons[i].IsFirstButton = ( i == 0 );
					_tabButtons[i].Orientation = Orientation;
					_tabButtons[i].Padding = padding;
					SetColumnWidth( i, _tabButtons[i].TabSelection == AppNavBarTab.None ? -2 : -1 );
					}
				SetRowHeight( 0, -1 );
				}
			else
				{
				// Vertical mode puts the title spacer in row 0, so button i goes into row i+1.
				SetCellView( 0, 0, _titleSpacer );
				SetRowHeight( 0, -1 );

				for( int i = 0; i < _tabButtonsCount; i++ )
					{
					SetCellView( 1 + i, 0, _tabButtons[i] );
					_tabButtons[i].IsFirstButton = ( i == 0 );
					_tabButtons[i].Orientation = Orientation;
					_tabButtons[i].Padding = padding;
					SetRowHeight( 1 + i, _tabButtons[i].TabSelection == AppNavBarTab.None ? -2 : -1 );
					}
				SetColumnWidth( 0, -1 );
				}
			ResumeLayout();
			}

		async void OnTabButtonClicked( AppNavBarButton btn )
			{
			if( btn.TabSelection == AppNavBarTab.None )
				return;

			// The button is highlighted at once; the one-millisecond delay yields before
			// SelectedTab changes and its handler updates all buttons.
			btn.IsSelected = true;
			await Task.Delay( 1 );
			SelectedTab = btn.TabSelection;
			}

		void OnSelectedTabChanged()
			{
			foreach( var btn in _tabButtons )
				{
				// Every button whose TabSelection equals SelectedTab is highlighted, and all
				// others are cleared.
				btn.IsSelected = (btn.TabSelection == SelectedTab);
				}
			}
		}
	}

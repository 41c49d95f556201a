/*
 * Builds a one-column sidebar that stacks up to three panels: prize info, chip colour values and
 * poker hand rankings. Each panel is shown or hidden by a flag on the blinds model, which is taken
 * from the controls view model. All three panels are created once in the constructor, and
 * OnSideBarSettingsChanged lays out only the enabled ones whenever a watched model property
 * changes. When the model allows it, tapping a panel opens that panel's settings and leaves
 * full-screen mode.
 */
using System.ComponentModel;

using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.BlindsDisplayViews
{
	using Models;

	public partial class XSideBarView : XTableLayoutView
	{
		public
		XSideBarView( ViewModels.XControlsViewModel controlsViewModel )
			: base("#SideBarView" )
		{
			// The blinds model must be read before the child views are created, since the prizes
			// and chips views take their data from it.
			_controlsViewModel = controlsViewModel;
			_blindsModel = _controlsViewModel.BlindsModel;
			_blindsModel.PropertyChanged += _blindsModel_PropertyChanged;

			SuspendLayout();
			{
				Padding = new XThickness( 6, 0 );

				RowCount = 2;
				ColumnCount = 1;
				DefaultCellAlignment
					= XTableCellAlignment.HorizontalCenter;

				// Prizes view
				_prizesView = new XPrizesView( _blindsModel );
				_prizesView.FillParent = true;

				// Hand rankings text
				_txtHandRanks = NewTextView( "" );
				_txtHandRanks.FillParent = true;

				// Chips Display
				_chipsDisplayView = new Chips.XChipsDisplayView( );
				_chipsDisplayView.FillParent = true;
				_chipsDisplayView.ChipList = _blindsModel.ChipList;

				// Cell placement is left to OnSideBarSettingsChanged, which resets the row count
				// set above and adds only the panels whose flags are on.
				OnSideBarSettingsChanged();
			}

			Theme.ColorsChanged += OnThemeColorsChanged;
			OnThemeColorsChanged();
			ResumeLayout();
		}

		private XAutoSizeTextView
		NewTextView( string text )
		{
			return new XAutoSizeTextView( text );
		}

		#region - OnUIEvent Override ------------------------------------------

		protected override void
		OnUIEvent( XViewUIEventArgs e )
		{
			// Here we look for tappable sidebar items.
			//
			if( e.EventType == XViewUIEventType.Tapped
				&& _blindsModel.TapSidebarToViewSettings )
			{
				// The tap is marked handled whenever sidebar tapping is enabled, even if it lands
				// outside all three panels; base.OnUIEvent still runs afterwards.
				e.Handled = true;

				// A panel matches when the tapped view lies anywhere in its view hierarchy, so
				// taps on nested child views count too.
				if( _prizesView.ViewHierachyContains( e.OriginatingView ) )
				{
					_controlsViewModel.NavigateTo(
						ViewModels.XControlsViewType
						.PrizePayoutCalculator,
						ViewModels.XControlsViewType.SidebarSettings );

					_blindsModel.FullScreen = false;
				}
				else if( _chipsDisplayView.ViewHierachyContains( e.OriginatingView ) )
				{
					_controlsViewModel.NavigateTo(
						ViewModels.XControlsViewType
						.ChipValuesSettings,
						ViewModels.XControlsViewType.SidebarSettings );

					_blindsModel.FullScreen = false;
				}
				else if( _txtHandRanks.ViewHierachyContains( e.OriginatingView ) )
				{
					_controlsViewModel.NavigateTo(
						ViewModels.XControlsViewType
						.SidebarSettings );

					_blindsModel.FullScreen = false;
				}
			}

			base.OnUIEvent( e );
		}
		#endregion

		#region - Event Handlers ----------------------------------------------

		private void
		_blindsModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			switch( e.PropertyName )
			{
				case "ShowHandRankings":
				case "ShowPrizes":
				case "ShowPrizePool":
				case "ShowChipColorValues":
				case "ShowCallTheClockButton":
					OnSideBarSettingsChanged();
					break;
			}
		}

		private void
		OnSideBarSettingsChanged()
		{
			// Rows are rebuilt from zero on each call, so a panel turned off simply isn't placed
			// again.
			SuspendLayout();

			this.RowCount = 0;
			this.ColumnCount = 0;

			int row = 0;

			if( _blindsModel.ShowPrizeInfo )
			{
				SetCellView( row, 0, _prizesView );
				SetRowHeight( row, 1f );
				row++;
			}

			if( _blindsModel.ShowChipColorValues )
			{
				// A top border is drawn only when a panel sits above this one, so the first
				// visible panel has none.
				_chipsDisplayView.Borders = new XThickness( 0, ( row > 0 ? 1 : 0 ), 0, 0 );
				SetCellView( row, 0, _chipsDisplayView );
				// The chip row gets a weight of 0.7 while hand rankings share the sidebar, e.g.
				// weights 1, 0.7 and 1 with all three panels shown.
				SetRowHeight( row, _blindsModel.ShowHandRankings ? 0.7f : 1f );
				row++;
			}

			if( _blindsModel.ShowHandRankings )
			{
				_txtHandRanks.Borders = new XThickness( 0, ( row > 0 ? 1 : 0 ), 0, 0 );
				_txtHandRanks.Text = "Royal Flush\n"
					+ "Straight Flush\n"
					+ "Four of a Kind\n"
					+ "Full House\n"
					+ "Flush\n"
					+ "Straight\n"
					+ "Three of a Kind\n"
					+ "Two Pair\n"
					+ "Pair\n"
					+ "High Card";
				SetCellView( row, 0, _txtHandRanks );
				SetRowHeight( row, 1f );
				row++;
			}

			ResumeLayout();
		}
		#endregion

		#region - OnThemeColorsChanged ----------------------------------------

		private void
		OnThemeColorsChanged()
		{
			_chipsDisplayView.BorderColor = Theme.MainBorderColor;
			_txtHandRanks.BorderColor = Theme.MainBorderColor;
			_txtHandRanks.ForeColor = Theme.BlindsDisplayLabelColor;
		}
		#endregion
	}
}

/*
 * Shows the payout list and a prize-pool summary as two stacked auto-sizing text tables. Both are
 * filled from the payout calculator model, reached through the blinds model. UpdatePrizeTablesText
 * rebuilds both tables and reruns when the blinds model's prize flags or any listed payout
 * property changes; hidden parts get a zero row height. LayoutContent reserves a right margin on
 * the prize list before the base table layout runs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using XLib;
using XLib.Drawing;

using XLib.Views;

namespace
BrameVan.BlindsAreUp.Views.BlindsDisplayViews
{
	using Models;

	public partial class XPrizesView : XTableLayoutView
	{
		public
		XPrizesView( XBlindsModel blindsModel ) : base( "PrizesView" )
		{
			_blindsModel = blindsModel;
			_blindsModel.PropertyChanged += _blindsModel_PropertyChanged;
			_payoutCalculatorModel = _blindsModel.PayoutCalculatorModel;
			_payoutCalculatorModel.PropertyChanged += _payoutCalculatorModel_PropertyChanged;

			_prizeListTable = new XAutoSizeTextTable( "_prizeListTable" );
			// The prize list may scale its font up to ten times the default, the pool summary up
			// to three times, with pool columns weighted 4:3 between label and value.
			_prizeListTable.MaxFontSize = XFont.DefaultFont.Size * 10.0f;

			_prizePoolTable = new XAutoSizeTextTable( "_prizePoolTable" );
			_prizePoolTable.SetColumnWeight( 0, 4.0f );
			_prizePoolTable.SetColumnWeight( 1, 3.0f );
			_prizePoolTable.MaxFontSize = XFont.DefaultFont.Size * 3.0f;

			RowCount = 2;
			ColumnCount = 1;
			SetCellView( 0, 0, _prizeListTable );
			SetCellView( 1, 0, _prizePoolTable );
			SetRowHeight(0, 1);
			SetRowHeight(1, 1);

			UpdatePrizeTablesText();

			Theme.ColorsChanged += OnThemeColorsChanged;
			OnThemeColorsChanged();
		}
		
		#region - LayoutContent Override --------------------------------------

		protected override Size
		LayoutContent( Rectangle layoutRect, bool measureOnly )
		{
			// Allow prize list to overflow in its width by adding a margin
			if( !XObject.IsUnconstrained( layoutRect.Width ) )
			{
				// The width is integer-divided by ten, then divided by the device pixel scaling,
				// e.g. width 400 at scaling 2 gives a margin of 20.
				int margin = (int) ( layoutRect.Width
					/ 10 / XPlatform.NativeViews.DevicePixelScaling );
				_prizeListTable.Margins = new XThickness( 0, 0, margin, 0 );
			}

			return base.LayoutContent( layoutRect, measureOnly );
		}
		#endregion

		#region - Event Handlers ----------------------------------------------

		private void
		_blindsModel_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			switch( e.PropertyName )
			{
				case "ShowPrizes":
				case "ShowPrizePool":
					UpdatePrizeTablesText();
					break;
			}
		}

		private void
		_payoutCalculatorModel_PropertyChanged( object sender,
			PropertyChangedEventArgs e )
		{
			if( e.PropertyName == XPayoutCalculatorModel.ShowTournamentViewProperty.Name
				|| e.PropertyName == "PrizeList"
				|| e.PropertyName == "PrizePool"
				|| e.PropertyName == XPayoutCalculatorModel.PlayersProperty.Name
				|| e.PropertyName == XPayoutCalculatorModel.RebuysProperty.Name
				|| e.PropertyName == XPayoutCalculatorModel.AddOnsProperty.Name
				|| e.PropertyName == XPayoutCalculatorModel.ExtrasProperty.Name
				|| e.PropertyName == XPayoutCalculatorModel.ShowRebuysProperty.Name
				|| e.PropertyName == XPayoutCalculatorModel.ShowAddOnsProperty.Name
				|| e.PropertyName == XPayoutCalculatorModel.ShowExtrasProperty.Name
				|| e.PropertyName == XPayoutCalculatorModel.ShowTableFeesProperty.Name )
			{
				UpdatePrizeTablesText();
			}
		}
		#endregion

		#region - Methods -----------------------------------------------------

		private void
		UpdatePrizeTablesText()
		{
			SuspendLayout();

			// A zero row height hides that table while keeping the two-row structure.
			SetRowHeight( 0, _blindsModel.ShowPrizes ? 1 : 0 );
			SetRowHeight( 1, _blindsModel.ShowPrizePool ? 1 : 0 );

			bool eitherOrBothShownThere = _blindsModel.ShowPrizes
				&& _blindsModel.ShowPrizePool;

			// If both prize list and pool are shown, align them toward
			// each other; otherwise center them.
			//
			_prizeListTable.TableAlignment = eitherOrBothShownThere
				? XContentAlignment.HorizontalRight
				: XContentAlignment.HorizontalCenter;

			_prizePoolTable.TableAlignment = eitherOrBothShownThere
				? XContentAlignment.HorizontalLeft
				: XContentAlignment.HorizontalCenter;

			// Prizes table
			_prizeListTable.SetTableSize( _payoutCalculatorModel.PrizeCount, 2 );
			// A null prize list is replaced by an empty string after the assertion logs it, so
			// Split below never sees null.
			if( !XLog.AssertNotNull( _payoutCalculatorModel.PrizeList,
				"_payoutCalculatorModel.PrizeList" ) )
				_payoutCalculatorModel.PrizeList = "";

			// PrizeList holds integers separated by commas in place order, e.g. "1000,600,400"
			// gives 1st 1,000, 2nd 600 and 3rd 400.
			var prizes = _payoutCalculatorModel.PrizeList.Split( ',' );
			int rowCount = 0;

			for( int prizeIndex = 0; prizeIndex < prizes.Length; prizeIndex++ )
			{
				string place = Theme.ToOrdinalText( prizeIndex + 1 ) + " ";
				int amount;

				// Parsing stops at the first entry that isn't an integer, so later places get no
				// row text; an empty list yields one empty entry and stops here.
				if( !int.TryParse( prizes[prizeIndex], out amount ) )
				{
					XLog.InternalError( "Invalid prize amount: '{0}'", prizes[prizeIndex] );
					break;
				}

				// N0 adds group separators and drops decimals, using the current culture.
				string prize = amount.ToString( "N0" );

				SetRowText( _prizeListTable, rowCount, place, prize );
				_prizeListTable.SetCellAlignment( rowCount, 0,
					XTableCellAlignment.VCenterLeft );
				_prizeListTable.SetCellAlignment( rowCount, 1,
					XTableCellAlignment.HorizontalCenter );

				// The place label is drawn at half the font scale of its amount.
				_prizeListTable.SetCellFontScale( rowCount, 0, 0.5f );
				rowCount++;
			}

			// Pool table
			int poolRowCount = ( _blindsModel.ShowPrizes ? 1 : 0 ) + 1;
			if( _payoutCalculatorModel.ShowTournamentView )
				poolRowCount += 1 + ( _payoutCalculatorModel.ShowRebuys ? 1 : 0 )
					+ ( _payoutCalculatorModel.ShowAddOns ? 1 : 0 )
					+ ( _payoutCalculatorModel.ShowExtras ? 1 : 0 );
			_prizePoolTable.SetTableSize( poolRowCount, 2 );
			// The pool table is filled even when hidden; only its visibility follows
			// ShowPrizePool.
			_prizePoolTable.Visible = _blindsModel.ShowPrizePool;
			rowCount = 0;

			if( _blindsModel.ShowPrizes )
			{
				// The blank first row appears only when the prize list is also shown.
				SetRowText( _prizePoolTable, rowCount,
					" ", " " );

				rowCount++;
			}

			SetRowText( _prizePoolTable, rowCount,
				"Prize Pool:", _payoutCalculatorModel.PrizePool.ToString( "N0" ) );

			rowCount++;

			if( _payoutCalculatorModel.ShowTournamentView )
			{
				SetRowText( _prizePoolTable, rowCount,
					"Players:", _payoutCalculatorModel.Players.ToString( ) );

				rowCount++;

				if( _payoutCalculatorModel.ShowRebuys )
				{
					SetRowText( _prizePoolTable, rowCount,
						"Rebuys:", _payoutCalculatorModel.Rebuys.ToString( ) );

					rowCount++;
				}

				if( _payoutCalculatorModel.ShowAddOns )
				{
					SetRowText( _prizePoolTable, rowCount,
						"Add-ons:", _payoutCalculatorModel.AddOns.ToString( ) );

					rowCount++;
				}

				if( _payoutCalculatorModel.ShowExtras )
				{
					SetRowText( _prizePoolTable, rowCount,
						"Extras:", _payoutCalculatorModel.Extras.ToString( ) );

					rowCount++;
				}
			}

			// Sets the table to the rows actually filled.
			_prizePoolTable.SetTableSize( rowCount, 2 );

			ResumeLayout();
		}

		private void
		SetRowText( XAutoSizeTextTable table, int row, string label, string text )
		{
			// Labels are right-aligned and values left-aligned in bold, so each pair meets at the
			// column boundary.
			table.SetCellText( row, 0, label );
			table.SetCellText( row, 1, text );
			table.SetCellAlignment( row, 0, XTableCellAlignment.VCenterRight );
			table.SetCellAlignment( row, 1, XTableCellAlignment.VCenterLeft );
			table.GetCellTextView( row, 1 ).Font.Bold = true;
		}
		#endregion

		#region - OnThemeColorsChanged ----------------------------------------

		private void
		OnThemeColorsChanged()
		{
			// The colour is set on this view, on both tables and on every cell view they hold at
			// this moment.
			var color = Theme.BlindsDisplayLabelColor;

			this.ForeColor = color;
			_prizeListTable.ForeColor = color;
			_prizePoolTable.ForeColor = color;

			foreach( var cellView in _prizeListTable.CellViews )
				cellView.ForeColor = color;

			foreach( var cellView in _prizePoolTable.CellViews )
				cellView.ForeColor = color;
		}
		#endregion
	}
}

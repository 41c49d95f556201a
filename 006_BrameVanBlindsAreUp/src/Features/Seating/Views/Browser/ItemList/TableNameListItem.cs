/*
 * Builds a one-row list item for a table: a name label bound to the table's index, an optional
 * warning image, and two count indicators for non-players and players. Counts, the non-player
 * indicator's visibility and the bold name are refreshed from TableStatus once at construction and
 * on every SeatedPlayerChanged event. The name color is set both by IsActive and by
 * HighlightAsPlayerCurrentSeat, so whichever changes last wins.
 */
using System;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;
using static XLib.XPlatform;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;


namespace BrameVan.BlindsAreUp.Features.Seating.Views.Browser.ItemList 
{
	public class PlayerCountIndicator: XTableLayoutView
	{
		private XTextView  _txtCount;
		private XImageView _imgPlayer;

		public PlayerCountIndicator(bool isNoNPlayer = false)
		{
			// Count starts at 0 so the bound text has a value before any real count arrives.
			Count = 0;

			_txtCount = new XTextView();
			_txtCount.BindTextTo(this, "Count", (c)=>c.ToString());

			if(isNoNPlayer)
			{
				_imgPlayer = new XImageView(XBitmap.FromResource(GetType().Assembly, "baseline_person_DarkRed_36dp.png"));
				_txtCount.ForeColor = Color.DarkRed;
			}
			else
			{
				_imgPlayer = new XImageView(XBitmap.FromResource(GetType().Assembly, "baseline_person_black_36dp.png"));
			}

			_imgPlayer.SizeImageToFontHeight = true;

			SetCellView(0, 0, _txtCount);
			SetCellView(0, 1, _imgPlayer);
			SetAllColumnWidths(-1f);
		}

		public int Count
		{
			// Reads the value stored under this property's name, with 0 if it was never set.
			get { return GetInt(0); }
			set { Set(value); }
		}

	}


	public class TableNameListItem : XTableLayoutView, IDisposable
	{
		public readonly TableStatus TableStatus;
		private XTextView _txtTableName;
		private PlayerCountIndicator _playerCountIndicator;
		private PlayerCountIndicator _nonPlayerCountIndicator;
		bool _highlightAsPlayerCurrentSeat;

		public TableNameListItem(TableStatus tableStatus, bool showWarningImage = false)
		{
			TableStatus = tableStatus;

			Padding       = new XThickness(3, 8, 0, 8);

			_txtTableName                 = new XTextView();
            _txtTableName.WordWrap = false;
			_txtTableName.BindTextTo(TableStatus, "TableIndex", (index)=>(string)$"Table {index}");

			XImageView imgSeatingWarning = null;
			if(showWarningImage)
			{
				imgSeatingWarning = new XImageView();
				imgSeatingWarning.Image = XBitmap.FromResource(typeof(RalleDexApp).Assembly, "warning.png");
				imgSeatingWarning.MaximumViewHeight = Font.CharHeight;
				imgSeatingWarning.BindVisibleTo(TableStatus, "ShowSeatingWarning");
			}

			_playerCountIndicator         = new PlayerCountIndicator();
			_nonPlayerCountIndicator      = new PlayerCountIndicator(true);

			// The counts are updated on each seat change and also called once here, so the item is
			// correct before the first event fires.
			TableStatus.SeatedPlayerChanged += (s, p) => _updatePlayerAndPlayerCounts();
			_updatePlayerAndPlayerCounts();

			SetCellView(0, 0, _txtTableName);
			// imgSeatingWarning is null when no warning image was requested.
			SetCellView(0, 1, imgSeatingWarning);
			SetCellView(0, 2, _nonPlayerCountIndicator);
			SetCellView(0, 3, _playerCountIndicator);

			SetColumnWidths(-2, -1, -1, -1);

			// Applies the color now and again on every IsActive change; inactive tables show dark
			// red.
			BindAndRunNow(TableStatus, "IsActive", () => _txtTableName.ForeColor = TableStatus.IsActive ? NativeViews.DefaultTextColor : Color.DarkRed);
		}

		public bool HighlightAsPlayerCurrentSeat
		{
			get {return _highlightAsPlayerCurrentSeat; }
			set
				{
					// Only a real change recolors the name. For example, with IsActive false the
					// name is dark red, and setting false again leaves it dark red. Going from
					// true to false sets the default color, not dark red.
					if(_highlightAsPlayerCurrentSeat != value)
					{
						_highlightAsPlayerCurrentSeat = value;
						_txtTableName.ForeColor = _highlightAsPlayerCurrentSeat ? Color.Blue : NativeViews.DefaultTextColor;
					}
				}
		}

		public void Dispose()
		{
			_txtTableName.UnbindAll();
		}

		public override string ToString()
		{
			return _txtTableName?.Text;
		}

		private void _updatePlayerAndPlayerCounts()
		{
			// Suspending layout batches the count, visibility and font changes into one layout
			// pass.
			SuspendLayout();

			_playerCountIndicator.Count = TableStatus.PlayerCount;

			var nonPlayerCount = TableStatus.NonPlayerCount;
			_nonPlayerCountIndicator.Count = nonPlayerCount;
			// The non-player indicator hides at zero, while the player indicator stays visible.
			_nonPlayerCountIndicator.Visible = nonPlayerCount > 0;

			_txtTableName.BoldFont = TableStatus.HasOccupiedSeats;

			ResumeLayout();
		}
	}
}

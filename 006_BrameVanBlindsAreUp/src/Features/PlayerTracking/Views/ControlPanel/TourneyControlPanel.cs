/*
 * Builds the tournament control panel as a grid of tally tiles for players, rebuys, add-ons,
 * bounties, early birds, extras and knockouts, each showing a count and a maximum taken from the
 * payout calculator. TourneyControlPanel creates all seven tiles once, then rebuilds the grid
 * whenever the bound visibility flags change, deferring the rebuild by 50 ms through a delayed
 * task on the UI thread. Add and undo clicks on a tile call back into the panel, which either
 * applies a PlayerTrackingOp to the game status or sends the user to the players page when
 * tracking uses a database. Each TourneyControlTile binds its buttons and labels to its own
 * string-keyed properties and to CanAdd/CanUndo properties on the game status.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.ControlPanel {
	/// <summary>
	/// Owns all seven tiles for its lifetime; only some are placed in the grid at a time, and
	/// GetTile returns the same instances whether or not they are shown.
	/// </summary>
	public class TourneyControlPanel : XTableLayoutView {
		private readonly XPagesViewModel _controlsViewModel;
		private readonly XBlindsModel _blindsModel;
		private readonly XPayoutCalculatorModel _payCalc;
		private readonly XChipStackSizes _stackSizes;
		private readonly GameStatusModel _gameStatus;
		private TourneyControlTile _tilePlayers;
		private TourneyControlTile _tileRebuys;
		private TourneyControlTile _tileAddOns;
		private TourneyControlTile _tileBounties;
		private TourneyControlTile _tileEarlyBirds;
		private TourneyControlTile _tileExtras;
		private TourneyControlTile _tileKnockouts;
		/// <summary>
		/// Number of tiles the current layout shows, starting at 2 for Players and Knockouts.
		/// NextCell reads it to choose two or three columns, so UpdatePanelLayout finishes counting
		/// before it places any tile after Players.
		/// </summary>
		private int _showTileCount;
		private XDelayedTask _delayedPanelLayout;

		public TourneyControlTile TilePlayers { get { return _tilePlayers; } }
		public TourneyControlTile TileRebuys { get { return _tileRebuys; } }
		public TourneyControlTile TileAddOns { get { return _tileAddOns; } }
		public TourneyControlTile TileBounties { get { return _tileBounties; } }
		public TourneyControlTile TileEarlyBirds { get { return _tileEarlyBirds; } }
		public TourneyControlTile TileExtras { get { return _tileExtras; } }
		public TourneyControlTile TileKnockouts { get { return _tileKnockouts; } }

		/// <summary>
		/// Tiles must exist before the first synchronous layout places them; later rebuilds go
		/// through the delayed task created afterwards.
		/// </summary>
		public TourneyControlPanel(XPagesViewModel a) {
			_controlsViewModel = a;
			_blindsModel = _controlsViewModel.BlindsModel;
			_payCalc = _blindsModel.PayoutCalculatorModel;
			_stackSizes = _blindsModel.StackSizes;
			_gameStatus = _blindsModel.GameStatus;
			PaddingAll = 1;
			WidthFillParent = true;
			CreateTiles();
			UpdatePanelLayout();
			_delayedPanelLayout = new XDelayedTask(UpdatePanelLayout, 50, runOnUIThread: true);
			// Layout reads AppConfig.UserHasFeatureEarlyBirds, so a subscription change schedules
			// a rebuild.
			AppConfig.SubscriptionLevel.Changed += UpdatePanelLayoutDelayed;
			BindAndRunNow(_blindsModel, "PlayerTrackingMode", OnPlayerTrackingModeChanged);
			OnPlayerTrackingModeChanged();
		}

		/// <summary>
		/// True once the layout has wrapped tiles onto a second row.
		/// </summary>
		public bool HasMultipleRows { get { return RowCount > 1; } }

		/// <summary>
		/// Logs an error and returns null for a value outside the seven known types, so callers
		/// must handle null.
		/// </summary>
		public TourneyControlTile GetTile(PlayerTrackingType typ) {
			switch (typ) {
				case PlayerTrackingType.Player: return _tilePlayers;
				case PlayerTrackingType.Rebuy: return _tileRebuys;
				case PlayerTrackingType.AddOn: return _tileAddOns;
				case PlayerTrackingType.Bounty: return _tileBounties;
				case PlayerTrackingType.EarlyBird: return _tileEarlyBirds;
				case PlayerTrackingType.Extra: return _tileExtras;
				case PlayerTrackingType.Knockout: return _tileKnockouts;
				default: XLog.Error($"Invalid PlayerTrackingType '{typ}'"); return null;
			}
		}

		/// <summary>
		/// Only the Players tile receives AltAction, so only it wires right-click and long-press
		/// handling. The Knockouts tile shows a minus prefix and hides its maximum. The three
		/// bounty-link flags refresh the bounty tile's message, and the visibility flags schedule a
		/// grid rebuild.
		/// </summary>
		private void CreateTiles() {
			_tilePlayers    = new TourneyControlTile(PlayerTrackingType.Player,    _gameStatus, AddAction, UndoAction, AltAction);
			_tileRebuys     = new TourneyControlTile(PlayerTrackingType.Rebuy,     _gameStatus, AddAction, UndoAction);
			_tileAddOns     = new TourneyControlTile(PlayerTrackingType.AddOn,     _gameStatus, AddAction, UndoAction);
			_tileBounties   = new TourneyControlTile(PlayerTrackingType.Bounty,    _gameStatus, AddAction, UndoAction);
			_tileEarlyBirds = new TourneyControlTile(PlayerTrackingType.EarlyBird, _gameStatus, AddAction, UndoAction);
			_tileExtras     = new TourneyControlTile(PlayerTrackingType.Extra,     _gameStatus, AddAction, UndoAction);
			_tileKnockouts  = new TourneyControlTile(PlayerTrackingType.Knockout,  _gameStatus, AddAction, UndoAction);
			_tileKnockouts.ShowAsMinus();
			_tileKnockouts.ShowMaxValue = false;
			_payCalc.Bind("BountiesLinkToBuyIns",  UpdateBountiesLinkedMessage);
			_payCalc.Bind("BountiesLinkToRebuys",  UpdateBountiesLinkedMessage);
			_payCalc.Bind("BountiesLinkToAddOns",  UpdateBountiesLinkedMessage);
			_payCalc.Bind("ShowTournamentView",    UpdatePanelLayoutDelayed);
			_stackSizes.Bind("RebuysAvailable",    UpdatePanelLayoutDelayed);
			_stackSizes.Bind("AddOnsAvailable",    UpdatePanelLayoutDelayed);
			_stackSizes.Bind("EarlyBirdsAvailable",UpdatePanelLayoutDelayed);
			_payCalc.Bind("ShowBounties",          UpdatePanelLayoutDelayed);
			_payCalc.Bind("ShowExtras",            UpdatePanelLayoutDelayed);
		}

		/// <summary>
		/// When bounties are linked, the tile hides its add button and maximum and shows a message
		/// instead; because UndoMessageText is bound, setting it swaps the undo button for the
		/// message label. Trim strips spaces and commas at both ends, so " Buy-ins, Rebuys, "
		/// becomes "Linked to:\nBuy-ins, Rebuys". An empty string restores the normal tile.
		/// </summary>
		private void UpdateBountiesLinkedMessage() {
			_tileBounties.SuspendLayout();
			var str = _payCalc.BountiesLinkedString;
			if (str.Length == 0) {
				_tileBounties.ShowAddButton = true;
				_tileBounties.UndoMessageText = "";
				_tileBounties.ShowMaxValue = true;
			} else {
				_tileBounties.ShowAddButton = false;
				_tileBounties.UndoMessageText = "Linked to:\n" + str.Trim(new char[] { ' ', ',' });
				_tileBounties.ShowMaxValue = false;
			}
			_tileBounties.ResumeLayout();
		}

		private void OnPlayerTrackingModeChanged() {}

		/// <summary>
		/// Matches the tile's Action&lt;TourneyControlTile&gt; delegate, so the click handler
		/// returns at once while the dialog path is awaited inside.
		/// </summary>
		private async void AddAction(TourneyControlTile tourneyControlTile) {
			await AddAction(tourneyControlTile, true);
		}
		/// <summary>
		/// A first add on an empty tournament (no players, tile at zero, model set to ask) shows
		/// the tracking-mode dialog. The panel stays disabled while the dialog is open, so a second
		/// click cannot start another one. canSelectTrackingMode is false when AltAction has
		/// already offered the dialog.
		/// </summary>
		private async Task AddAction(TourneyControlTile tourneyControlTile, bool canSelectTrackingMode) {
			if (canSelectTrackingMode && _payCalc.Players == 0 && tourneyControlTile.CurrentValue == 0 && _blindsModel.AskForPlayerTrackingMode) {
				Enabled = false;
				await _controlsViewModel.ShowPlayerTrackingModeDialogAsync();
				Enabled = true;
			}
			// In database mode every type except Extra goes to the players page, configured for an
			// add of that type; otherwise the tile flashes and the add is applied directly.
			if (_blindsModel.PlayerTrackingUsesDatabase && tourneyControlTile.PlayerTrackingType != PlayerTrackingType.Extra) {
				_controlsViewModel.TourneyPlayersPageModel.RequestConfigureForAdd(tourneyControlTile.PlayerTrackingType);
				 _controlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage);
			} else {
				tourneyControlTile.FlashBackcolor();
				_gameStatus.DoAction(new PlayerTrackingOp(true, tourneyControlTile.PlayerTrackingType));
			}
		}

		/// <summary>
		/// On the Players tile, add may first offer the mode dialog. In NumbersOnly mode, both add
		/// and undo open the set-number-of-entries dialog; otherwise the normal add (without asking
		/// again) or undo runs. Other tiles fall back to plain add or undo.
		/// </summary>
		private async void AltAction(TourneyControlTile tourneyControlTile, bool isAdd) {
			if (tourneyControlTile.PlayerTrackingAction.PlayerTrackingType == PlayerTrackingType.Player) {
				if (isAdd && _payCalc.Players == 0 && tourneyControlTile.CurrentValue == 0 && _blindsModel.AskForPlayerTrackingMode) {
					await _controlsViewModel.ShowPlayerTrackingModeDialogAsync();
				}
				if (_blindsModel.PlayerTrackingMode == PlayerTrackingMode.NumbersOnly) {
					await _controlsViewModel.ShowSetNumberOfEntriesDialog();
				} else {
					if (isAdd) { await AddAction(tourneyControlTile, false); } else { UndoAction(tourneyControlTile); }
				}
			} else if (isAdd) {
				AddAction(tourneyControlTile);
			} else {
				UndoAction(tourneyControlTile);
			}
		}

		/// <summary>
		/// Mirrors AddAction without the mode dialog: it either applies a PlayerTrackingOp with
		/// false or sends the user to the players page configured for an undo.
		/// </summary>
		private void UndoAction(TourneyControlTile tourneyControlTile) {
			if (!_blindsModel.PlayerTrackingUsesDatabase || tourneyControlTile.PlayerTrackingType == PlayerTrackingType.Extra) {
				tourneyControlTile.FlashBackcolor();
				_gameStatus.DoAction(new PlayerTrackingOp(false, tourneyControlTile.PlayerTrackingType));
			} else {
				_controlsViewModel.TourneyPlayersPageModel.RequestConfigureForUndo(tourneyControlTile.PlayerTrackingType);
				 _controlsViewModel.NavigateTo(XPageViewType.TourneyPlayersPage);
			}
		}

		/// <summary>
		/// Target of the property bindings, so bursts of changes reach the layout through the 50 ms
		/// delayed task.
		/// </summary>
		private void UpdatePanelLayoutDelayed() {
			_delayedPanelLayout.Start();
		}

		/// <summary>
		/// Rebuilds the grid from scratch. Players is always first at (0,0) and Knockouts is always
		/// last. Example with rebuys and add-ons only: the count is 4, so columns wrap after column
		/// 1, giving Players (0,0), Rebuys (0,1), AddOns (1,0) and Knockouts (1,1), a 2x2 grid.
		/// </summary>
		private void UpdatePanelLayout() {
			XLog.AssertOnUIThread();
			SuspendLayout();
			Clear();
			int row = 0;
			int col = 0;
			int n = 0;
			_showTileCount = 2;
			SetCellView(row, col, _tilePlayers);
			NextCell(ref row, ref col);
			n += 1;
			if (_payCalc.ShowTournamentView) {
				bool haveRebuys = _stackSizes.RebuysAvailable;
				bool haveAddOns = _stackSizes.AddOnsAvailable;
				bool haveBounties = _payCalc.ShowBounties;
				bool haveEarlyBirds = _stackSizes.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds;
				bool haveExtras = _payCalc.ShowExtras;
				bool haveExtrasInserted = false;
				if (haveRebuys) { _showTileCount += 1; }
				if (haveAddOns) { _showTileCount += 1; }
				if (haveBounties) { _showTileCount += 1; }
				if (haveEarlyBirds) { _showTileCount += 1; }
				if (haveExtras) { _showTileCount += 1; }
				if (haveEarlyBirds) { SetCellAndAdvance(ref row, ref col, _tileEarlyBirds, ref n); }
				if (haveBounties) { SetCellAndAdvance(ref row, ref col, _tileBounties, ref n); }
				// Extras joins the first row only if that row has not filled yet; otherwise it is
				// placed after add-ons.
				if (haveExtras && row == 0) { SetCellAndAdvance(ref row, ref col, _tileExtras, ref n); haveExtrasInserted = true; }
				// With more than three tiles and only one tile beside Players, this wraps so
				// rebuys start row 1. Example with bounties, rebuys and add-ons (count 5): Players
				// (0,0) and Bounties (0,1) fill row 0, then Rebuys (1,0), AddOns (1,1) and
				// Knockouts (1,2).
				if (_showTileCount > 3 && n == 2 && col != 0) { NextLine(ref row, ref col); }
				if (haveRebuys) { SetCellAndAdvance(ref row, ref col, _tileRebuys, ref n); }
				if (haveAddOns) { SetCellAndAdvance(ref row, ref col, _tileAddOns, ref n); }
				if (haveExtras && !haveExtrasInserted) { SetCellAndAdvance(ref row, ref col, _tileExtras, ref n); }
				if (ColumnCount == 3) { col = 2; } // put the knockouts tile in the rightmost column if three columns are being displayed
			} else {
				bool haveEarlyBirds = _stackSizes.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds;
				if (haveEarlyBirds) { _showTileCount += 1; }
				if (haveEarlyBirds) { SetCellAndAdvance(ref row, ref col, _tileEarlyBirds, ref n); }
			}
			SetCellView(row, col, _tileKnockouts);
			n += 1;
			SetAllColumnWidths(1f);
			// Runs on every rebuild, so the bounty tile matches the current link flags after it is
			// re-placed.
			UpdateBountiesLinkedMessage();
			// The container two levels up is asked to lay out again, since the panel's row count
			// may have changed.
			Parent?.Parent?.RequiresLayout();
			ResumeLayout();
		}

		/// <summary>
		/// n counts placed tiles; the wrap test in UpdatePanelLayout reads it.
		/// </summary>
		private void SetCellAndAdvance(ref int row, ref int col, TourneyControlTile tile, ref int n) {
			SetCellView(row, col, tile);
			NextCell(ref row, ref col);
			n += 1;
		}

		/// <summary>
		/// Wraps after column 1 when exactly four tiles are shown and after column 2 otherwise.
		/// With four tiles, (0,1) advances to (1,0).
		/// </summary>
		private void NextCell(ref int row, ref int col) {
			int lastCol = _showTileCount == 4 ? 1 : 2;
			if (col < lastCol) {
				col += 1;
			} else {
				row += 1;
				col = 0;
			}
		}

		/// <summary>
		/// Forces a new row whatever the current column.
		/// </summary>
		private void NextLine(ref int row, ref int col) {
			row += 1;
			col = 0;
		}
	}

	/// <summary>
	/// Three-row, two-column tile: the add button spans row 0, the label and value fill row 1, and
	/// the undo button (or a message) and the max text fill row 2.
	/// </summary>
	public class TourneyControlTile : XTableLayoutView {
		private PlayerTrackingAction _action;
		private XCustomButton2 _btnAdd;
		private XTextView2 _txtValueLabel;
		private XTextView2 _txtValueText;
		private XCustomButton2 _btnUndo;
		private XTextView2 _txtUndoMessage;
		private XTextView2 _txtMax;
		private GameStatusModel _gameStatus;
		private string _gameStatusCanAddPropertyName;
		private string _gameStatusCanUndoPropertyName;
		private Color _normalBackColor;
		private Color _clickedBackColor;
		private XDelayedTask _delayedRestoreBackColor;
		private Tuple<int, int> _locationUndoCell;
		private Action<TourneyControlTile> _addAction;
		private Action<TourneyControlTile> _undoAction;
		private Action<TourneyControlTile, bool> _altAction;

		public TourneyControlTile(PlayerTrackingType trackingType, GameStatusModel gameStatus,
			Action<TourneyControlTile> addAction, Action<TourneyControlTile> undoAction, Action<TourneyControlTile, bool> altAction = null) {
			PlayerTrackingType = trackingType;
			// Indexes Actions by the enum's integer value, so the Actions order must match the
			// PlayerTrackingType values.
			_action = PlayerTrackingAction.Actions[(int)trackingType];
			_gameStatus = gameStatus;
			XPayoutCalculatorModel calc = _gameStatus.PayCalc;
			_addAction = addAction;
			_undoAction = undoAction;
			_altAction = altAction;
			// A current-value property named X yields "CanAddX" and "CanUndoX"; the game status
			// properties with those names drive the buttons' Enabled state.
			_gameStatusCanAddPropertyName = "CanAdd" + _action.PayCalcCurrentValuePropertyName;
			_gameStatusCanUndoPropertyName = "CanUndo" + _action.PayCalcCurrentValuePropertyName;
			_btnAdd = NewAddButton(_action.ActionTextColor);
			_txtValueLabel = NewLabel(true, false);
			_txtValueText = NewLabel(true, true);
			_btnUndo = NewUndoButton();
			_txtUndoMessage = NewLabel();
			_txtMax = NewLabel();
			_normalBackColor = BackColor;
			// Halfway between the normal background and the action colour; FlashBackcolor shows it
			// briefly.
			_clickedBackColor = _normalBackColor.Interpolate(_action.ActionTextColor, 0.5);
			_txtValueLabel.TextAlign = XContentAlignment.MiddleRight;
			_txtValueText.TextAlign = XContentAlignment.MiddleCenter;
			_txtMax.TextAlign = XContentAlignment.MiddleCenter;
			AddButtonText = "+ " + _action.TileSingularTitle;
			ValueLabel = _action.TilePluralTitle + ":";
			_btnAdd.BindToSource("Text", this, "AddButtonText");
			_btnAdd.BindToSource("Visible", this, "ShowAddButton");
			_txtValueLabel.BindToSource("Text", this, "ValueLabel");
			_txtValueText.BindToSource("Text", this, "ValueText");
			_btnUndo.BindToSource("Text", this, "UndoButtonText");
			_txtMax.BindToSource("Text", this, "MaxText");
			_txtMax.BindToSource("Visible", this, "ShowMaxValue");
			_btnAdd.BindToSource("Enabled", _gameStatus, _gameStatusCanAddPropertyName);
			_btnUndo.BindToSource("Enabled", _gameStatus, _gameStatusCanUndoPropertyName);
			Bind("CurrentValue",   OnCurrentValueChanged);
			Bind("MaxValue",       OnMaxValueChanged);
			// A change to either property re-lays out the undo cell.
			Bind("ShowMaxValue",   UpdateUndoMaxValueLayout);
			Bind("UndoMessageText",UpdateUndoMaxValueLayout);
			UndoButtonText = "Undo";
			ShowAddButton = true;
			ShowMaxValue = true;
			Bind(_gameStatus, _gameStatusCanAddPropertyName, UpdateTileState);
			SetCellView(0, 0, _btnAdd);
			SetColSpan(0, 0, 2);
			SetCellView(1, 0, _txtValueLabel);
			SetCellView(1, 1, _txtValueText);
			SetCellView(2, 0, _btnUndo);
			SetCellView(2, 1, _txtMax);
			// Column widths in a 5:3 ratio, label column wider.
			SetColumnWidths(new float[] { 5f, 3f });
			// Set after the Bind calls and the ShowMaxValue assignment, whose callbacks skip work
			// while this is null; the explicit UpdateUndoMaxValueLayout call below then builds the
			// cell once.
			_locationUndoCell = new Tuple<int, int>(2, 0);
			MarginsAll = 1;
			BordersAll = 1;
			BorderColor = Theme.MainBorderColor;
			BorderCornerRadius = 6;
			PaddingAll = 3;
			// Property names come from the action; a change fires OnMaxValueChanged or
			// OnCurrentValueChanged.
			BindToSource("MaxValue",     calc, _action.PayCalcMaxValuePropertyName);
			BindToSource("CurrentValue", calc, _action.PayCalcCurrentValuePropertyName);
			// Restores the normal background 500 ms after FlashBackcolor starts it.
			_delayedRestoreBackColor = new XDelayedTask(() => BackColor = _normalBackColor, 500);
			_btnAdd.Click  += (s, e) => OnAddClicked();
			_btnUndo.Click += (s, e) => OnUndoClicked();
			if (_altAction != null) {
				_btnAdd.EnableLongPressDetection = true;
				_btnAdd.RightClickLongPress  += OnAddRightClickLongPress;
				_btnUndo.EnableLongPressDetection = true;
				_btnUndo.RightClickLongPress += OnUndoRightClickLongPress;
			}
			UpdateUndoMaxValueLayout();
			UpdateTileState();
		}
		public PlayerTrackingType PlayerTrackingType { get; private set; }
		public PlayerTrackingAction PlayerTrackingAction { get { return _action; } }
		/// <summary>
		/// Changes only the button text; a click still calls the add action.
		/// </summary>
		public void ShowAsMinus() {
			AddButtonText = "- " + _action.TileSingularTitle;
		}
		/// <summary>
		/// These properties are stored by string key, and Bind and BindToSource refer to those same
		/// strings, so renaming a property means changing the strings too.
		/// </summary>
		public string UndoMessageText {
			get { return GetString("", "UndoMessageText"); }
			set { Set(value, "UndoMessageText"); }
		}
		public bool ShowAddButton {
			get { return GetBool(false, "ShowAddButton"); }
			set { Set(value, "ShowAddButton"); }
		}
		public bool ShowMaxValue {
			get { return GetBool(false, "ShowMaxValue"); }
			set { Set(value, "ShowMaxValue");; }
		}
		public string AddButtonText {
			get { return GetString("", "AddButtonText"); }
			set { Set(value, "AddButtonText"); }
		}
		private string ValueLabel {
			get { return GetString("", "ValueLabel"); }
			set { Set(value, "ValueLabel"); }
		}
		public int CurrentValue {
			get { return GetInt(0, "CurrentValue"); }
			set { Set(value, "CurrentValue"); }
		}
		private string UndoButtonText {
			get { return GetString("", "UndoButtonText"); }
			set { Set(value, "UndoButtonText"); }
		}
		public int MaxValue {
			get { return GetInt(0, "MaxValue"); }
			set { Set(value, "MaxValue"); }
		}
		private string ValueText {
			get { return GetString("", "ValueText"); }
			set { Set(value, "ValueText"); }
		}
		private string MaxText {
			get { return GetString("", "MaxText"); }
			set { Set(value, "MaxText"); }
		}

		private XCustomButton2 NewAddButton(Color clr) {
			var newView = new XCustomButton2();
			newView.MaxFontSize = FontSize * 1.2f;
			newView.BoldFont = true;
			newView.Padding = new XThickness(6, 2, 6, 5);
			newView.ForeColor = clr;
			return newView;
		}

		private XCustomButton2 NewUndoButton() {
			var newView = new XCustomButton2();
			newView.GoneWhenNotVisible = false;
			newView.MaxFontSize = FontSize * 0.9f;
			newView.Padding = new XThickness(6, 0, 6, 3);
			return newView;
		}

		private XTextView2 NewLabel(bool large=false, bool bold = false) {
			var newView = new XTextView2("", false);
			newView.Padding = new XThickness(6, 0);
			newView.AutoSize = true;
			if (large && bold) { newView.AutoSizeMaxFontSize = FontSize * 1.2f; }
			else if (large) { newView.AutoSizeMaxFontSize = FontSize; }
			else { newView.AutoSizeMaxFontSize = FontSize * 0.8f; }
			if (bold) { newView.BoldFont = true; }
			return newView;
		}

		private void OnCurrentValueChanged() {
			// "N0" adds group separators and no decimals, so 1234 shows as "1,234" under an
			// English culture.
			ValueText = CurrentValue.ToString("N0");
			UpdateTileState();
		}
		private void OnMaxValueChanged() {
			// Two lines, such as "Max\n1,000".
			MaxText = $"Max\n{MaxValue:N0}";
			UpdateTileState();
		}

		/// <summary>
		/// The max label turns red once the count reaches the maximum. For example, current 10 and
		/// max 10 gives red; so does 0 and 0.
		/// </summary>
		private void UpdateTileState() {
			int cur = CurrentValue;
			int max = MaxValue;
			_txtMax.ForeColor = (cur >= max ? Color.Red : ForeColor);
		}

		/// <summary>
		/// The undo cell shows the undo button when the message is empty, otherwise the message
		/// label. The message spans both columns when the maximum is hidden, covering the max cell.
		/// </summary>
		private void UpdateUndoMaxValueLayout() {
			SuspendLayout();
			if (_locationUndoCell != null) {
				string undoMessageText = UndoMessageText;
				if (string.IsNullOrEmpty(undoMessageText)) {
					SetColSpan(_locationUndoCell.Item1, _locationUndoCell.Item2, 1);
					SetCellView(_locationUndoCell.Item1, _locationUndoCell.Item2, _btnUndo);
				} else {
					SetColSpan(_locationUndoCell.Item1, _locationUndoCell.Item2, ShowMaxValue ? 1 : 2);
					SetCellView(_locationUndoCell.Item1, _locationUndoCell.Item2, _txtUndoMessage);
					_txtUndoMessage.Text = undoMessageText;
					_txtUndoMessage.RequiresLayout();
				}
			}
			ResumeLayout();
		}

		/// <summary>
		/// A hidden add button, as on a linked bounty tile, makes CanAdd false, so clicks are
		/// ignored.
		/// </summary>
		public bool CanAdd  { get { return _btnAdd.Visible && _btnAdd.Enabled; } }
		public bool CanUndo { get { return _btnUndo.Visible && _btnUndo.Enabled; } }

		/// <summary>
		/// Public, so it can be invoked without a click, but it still checks the callback and
		/// CanAdd.
		/// </summary>
		public void OnAddClicked() {
			if (!XLog.AssertNotNull(_addAction, "_addAction")) { return; }
			if (!CanAdd) { return; }
			_addAction(this);
		}
		public void OnUndoClicked() {
			if (!XLog.AssertNotNull(_undoAction, "_undoAction")) { return; }
			if (!CanUndo) { return; }
			_undoAction(this);
		}
		/// <summary>
		/// Marks the event handled before running the alternate add.
		/// </summary>
		public void OnAddRightClickLongPress(object sender, XViewUIEventArgs e) {
			if (!XLog.AssertNotNull(_altAction, "_altAction")) { return; }
			e.Handled = true;
			_altAction(this, true);
		}
		public void OnUndoRightClickLongPress(object sender, XViewUIEventArgs e) {
			if (!XLog.AssertNotNull(_altAction, "_altAction")) { return; }
			e.Handled = true;
			_altAction(this, false);
		}
		/// <summary>
		/// Starts the 500 ms restore timer, then shows the clicked colour.
		/// </summary>
		public void FlashBackcolor() {
			_delayedRestoreBackColor.Start();
			BackColor = _clickedBackColor;
		}
	}
}

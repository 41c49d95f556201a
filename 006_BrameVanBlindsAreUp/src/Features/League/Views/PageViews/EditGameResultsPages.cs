/*
 * Builds the views for editing one league game's results: shared money-label helpers and a
 * prize-pool totals section, a row view for each player entry, a players tab that pairs a sorted
 * entry list with a details panel, and a setup tab for date, title and money amounts. Every view
 * binds to the same EditGameResultsPageModel, so edits made in either tab show up in the totals
 * section that both tabs add. Selection runs both ways: choosing a list row sets the model's
 * SelectedPlayerEntry, and a change to that property pushes the selection back into the list once
 * the adapter has finished syncing. The add, rebuy and delete handlers share an IsBusy flag, and
 * each returns early while another is still running.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.Status;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Players.Views;
using BrameVan.BlindsAreUp.ViewModels.Pages.League;
using BrameVan.BlindsAreUp.Features.League.Views.Parts;

namespace BrameVan.BlindsAreUp.Features.League.Views.PageViews;

#region class EditGameResultsCommon
public static class EditGameResultsCommon
{
	/// <summary>
	/// Background colours for money cells: plain amounts use the payout calculator's money colour,
	/// the allocated sum is sky blue, and a non-zero difference turns light yellow through
	/// IntToNonZeroWarningBackColor.
	/// </summary>
	public static readonly Color MoneyNormalBackColor = Color.Transparent;
	public static readonly Color MoneyAmountBackColor = XPayoutCalculatorModel.MoneyBackColor;
	public static readonly Color MoneyAllocatedBackColor = Color.LightSkyBlue;
	public static readonly Color MoneyAmountWarningBackColor = Color.LightYellow;

	/// <summary>
	/// Returns a three-row table of label and value cells for available, allocated and difference
	/// amounts. When colonAfterLabel is true, a line break joins the two label words, giving
	/// "Available\nPrize Pool:"; when it is false, a space joins them.
	/// </summary>
	public static XView NewPrizeTotalsSection(EditGameResultsPageModel pageModel, bool colonAfterLabel = false)
	{
		XTextView SmallLabel(string text)
		{
			XTextView label = new(text);
			label.FontSize *= 0.9f;
			label.Margins = label.Margins.WithLeftSetTo(3);
			label.TextAlign = XContentAlignment.MiddleLeft;
			return label;
		}

		XTextView lblAvailablePrizePool = NewMoneyTextView(1, true);
		lblAvailablePrizePool.BackColor = MoneyAmountBackColor;
		lblAvailablePrizePool.BindTextTo(pageModel, nameof(EditGameResultsPageModel.AvailablePrizePool), TourneyStatusSummaryView.FormatMoneyAmount);

		XTextView lblAllocatedPrizePool = NewMoneyTextView(1, true);
		lblAllocatedPrizePool.BackColor = MoneyAllocatedBackColor;
		lblAllocatedPrizePool.BindTextTo(pageModel, nameof(EditGameResultsPageModel.AllocatedPrizePool), TourneyStatusSummaryView.FormatMoneyAmount);

		XTextView lblDifference = NewMoneyTextView(1, false);
		// The difference cell binds both its colour and its text to the same property, so a zero
		// shows on a transparent background and any other value shows on yellow.
		lblDifference.BindToSource(nameof(XView.BackColor), pageModel, nameof(EditGameResultsPageModel.AvailableAllocatedPrizePoolDifference), IntToNonZeroWarningBackColor);
		lblDifference.BindTextTo(pageModel, nameof(EditGameResultsPageModel.AvailableAllocatedPrizePoolDifference), TourneyStatusSummaryView.FormatMoneyAmount);

		var label = colonAfterLabel ? "\n" : " ";
		XTableLayoutView layout = new();
		layout.SetCellView(0, 0, SmallLabel("Available" + label + "Prize Pool:"));
		layout.SetCellView(0, 1, lblAvailablePrizePool, XContentAlignment.MiddleCenter);
		layout.SetCellView(1, 0, SmallLabel("Allocated" + label + "to players:"));
		layout.SetCellView(1, 1, lblAllocatedPrizePool, XContentAlignment.MiddleCenter);
		layout.SetCellView(2, 0, SmallLabel("Difference:"));
		layout.SetCellView(2, 1, lblDifference, XContentAlignment.MiddleCenter);
		layout.SetColumnWidths(-2, -1);
		return layout;
	}

	/// <summary>
	/// Moves vertical space from padding to margin: the padding is 3 - verticalMargin and the
	/// margin is verticalMargin, so the two add up to 3 for inputs from 0 to 3. For example, 1
	/// gives a padding of 2 and a margin of 1.
	/// </summary>
	public static XTextView NewMoneyTextView(int verticalMargin = 0, bool bold = false)
	{
		XTextView view = new()
		{
			WidthFillParent = true,
			BoldFont = bold,
			Padding = new(6, 3 - verticalMargin),
			Margins = new(6, verticalMargin, 3, verticalMargin),
			TextAlign = XContentAlignment.MiddleRight
		};
		// The minimum width is measured from "-9,999" in the view's own font, so a negative
		// four-digit amount with a separator fits.
		view.MinimumContentWidth = XPlatform.MeasureText(view.Font, "-9,999", multiline: false).Width;
		return view;
	}

	/// <summary>
	/// Binding converter that highlights only negative values of int or either XDecimal type. For
	/// example, -20 gets the money colour, while 20, 0, null or any other type gets transparent.
	/// </summary>
	public static object IntToBountyAmountBackColor(object? value)
	{
		if (value is int i)
			return i < 0 ? MoneyAmountBackColor : MoneyNormalBackColor;
		else if (value is XDecimal<DecimalParams0> xm0)
			return xm0 < 0 ? MoneyAmountBackColor : MoneyNormalBackColor;
		else if (value is XDecimal<DecimalParams2> xm2)
			return xm2 < 0 ? MoneyAmountBackColor : MoneyNormalBackColor;
		return MoneyNormalBackColor;
	}

	/// <summary>
	/// Binding converter: zero of any of the three numeric types, null, or an unknown type gives
	/// transparent, and any non-zero value gives the yellow warning colour. For example, an
	/// unallocated 15 shows yellow.
	/// </summary>
	public static object IntToNonZeroWarningBackColor(object? value)
	{
		if (value is int i)
			return i == 0 ? MoneyNormalBackColor : MoneyAmountWarningBackColor;
		else if (value is XDecimal<DecimalParams0> xm0)
			return xm0 == 0 ? MoneyNormalBackColor : MoneyAmountWarningBackColor;
		else if (value is XDecimal<DecimalParams2> xm2)
			return xm2 == 0 ? MoneyNormalBackColor : MoneyAmountWarningBackColor;
		return MoneyNormalBackColor;
	}
}
#endregion

#region class EditGameResultsListItemView
/// <summary>
/// One list row with three cells: finish position on the left, name over stats in the middle, and
/// league points on the right. Dispose releases only the name view.
/// </summary>
public class EditGameResultsListItemView : XTableLayoutView, IDisposable
{
	private PlayerNameView? _playerNameView;

	public EditGameResultsListItemView(PlayerEntry playerEntry, XObject? playerResult)
	{
		var lblPosition = new XTextView();
		lblPosition.Padding = new(6, 6);
		// Shows the position with a closing parenthesis, so 3 becomes "3)".
		lblPosition.BindToSource(nameof(XTextView.Text), playerEntry, nameof(PlayerEntry.FinishPosition), obj => (string)$"{obj})");

		var playerId = playerEntry.PlayerStatus.PlayerId;
		// When the caller passes no player result, falls back to the player from the entry's
		// status and then to the entry itself, so the name view gets a non-null object.
		playerResult ??= (XObject?)playerEntry.PlayerStatus?.GetPlayerOrNull() ?? playerEntry;
		_playerNameView = new(playerResult, playerId, playerEntry.DisplayName, playerEntry);
		_playerNameView.Padding = new(6, 6, 0, 3);
		// The name is bold while the entry has more than zero league points.
		_playerNameView.BindAndRunNow(playerEntry, nameof(PlayerEntry.LeaguePoints), () =>
		{
			_playerNameView.Name1Bold = playerEntry.LeaguePoints > 0;
		});
		_playerNameView.BindAndRunNow(playerEntry, nameof(PlayerEntry.PrizeAmount), () =>
		{
			// A zero prize leaves the info line blank; otherwise it reads, for example, "Prize:
			// 50".
			_playerNameView.InfoLine = playerEntry.PrizeAmount == 0 ? "" : $"Prize: {playerEntry.PrizeAmount}";
		});

		var statsRow = new PlayerEntryStatsRow(playerEntry, false);
		statsRow.Padding = new(6, 0, 0, 3);

		XTextView lblPoints = new();
		lblPoints.BoldFont = true;
		lblPoints.Padding = new(6, 6);
		lblPoints.TextAlign = XContentAlignment.MiddleRight;
		lblPoints.BindTextTo(playerEntry, nameof(PlayerEntry.LeaguePointsFormatted));

		XTableLayoutView nameStatsLayout = new();
		nameStatsLayout.SetCellView(0, 0, _playerNameView);
		nameStatsLayout.SetCellView(1, 0, statsRow);
		nameStatsLayout.SetRowHeights(-2, -1);

		SetCellView(0, 0, lblPosition);
		SetCellView(0, 1, nameStatsLayout);
		SetCellView(0, 2, lblPoints);
		SetColumnWidths(-1, -2, -1);
	}

	public void Dispose()
	{
		_playerNameView?.Dispose();
	}
}
#endregion

#region class EditGameResultsPlayersTab
/// <summary>
/// Two equal-weight columns: the player entry list on the left and the selected entry's editable
/// results on the right.
/// </summary>
public class EditGameResultsPlayersTab : XTableLayoutView
{
	private readonly EditGameResultsPageModel _pageModel;
	private XListViewAdapter<PlayerEntry>? _listViewAdapter;
	private SelectDatabasePlayerDialog? _selectDatabasePlayerDialog;
	/// <summary>
	/// Set for the duration of the add, rebuy and delete handlers so they cannot overlap.
	/// </summary>
	private bool IsBusy;

	public EditGameResultsPlayersTab(EditGameResultsPageModel pageModel)
	{
		_pageModel = pageModel;

		Borders = Theme.BordersTopOnly;
		BorderColor = Theme.LightBorderColor;

		SetCellView(0, 0, CreatePlayerList());
		SetCellView(0, 1, CreateDetailsView());
		SetColumnWidths(1, 1);
	}

	private XView CreatePlayerList()
	{
		XListView listView = new();
		listView.BackColor = Theme.ControlsBackColorDark;
		// The adapter mirrors EditPlayerEntries into the list view, builds each row with
		// CreateListItem and keeps the rows ordered by SortTourneyOrder. The model's
		// EntryOrderChanged event also forces a re-sort.
		_listViewAdapter = new(_pageModel.EditPlayerEntries, listView, CreateListItem);
		_listViewAdapter.KeepListViewSorted = true;
		_listViewAdapter.ItemComparison = PlayerEntry.SortTourneyOrder;
		_listViewAdapter.SelectedItemChanged += () => _pageModel.SelectedPlayerEntry = _listViewAdapter.SelectedItem;

		// Model-to-list direction of the selection link. The inequality check skips changes that
		// came from the list itself, and the wait lets a newly added entry get its row before it
		// is selected.
		this.BindAndRunNow(_pageModel, nameof(EditGameResultsPageModel.SelectedPlayerEntry), async () =>
		{
			if (_listViewAdapter.SelectedItem != _pageModel.SelectedPlayerEntry)
			{
				await _listViewAdapter.WaitForSyncToFinish();
				_listViewAdapter.SelectedItem = _pageModel.SelectedPlayerEntry;
			}
		});
		this.BindAndRunNow(_pageModel, nameof(EditGameResultsPageModel.EmptyPlayerEntriesMessage), () =>
		{
			_listViewAdapter.EmptyListMessage = _pageModel.EmptyPlayerEntriesMessage;
		});
		_pageModel.EntryOrderChanged += () => _listViewAdapter.Sort();
		return listView;
	}

	/// <summary>
	/// Looks the player up in the database by the entry's player id. If the lookup gives nothing,
	/// the row view applies its own fallback.
	/// </summary>
	private XView CreateListItem(PlayerEntry playerEntry)
	{
		var playerId = playerEntry.PlayerStatus.PlayerId;
		var playerResult = _pageModel.PlayerDatabase.GetPlayer(playerId);
		return new EditGameResultsListItemView(playerEntry, playerResult);
	}

	/// <summary>
	/// The "no entry selected" message shows when PlayerEntryVisible is not true, and the results
	/// view shows when it is, so one of the two fills the panel at a time.
	/// </summary>
	private XView CreateDetailsView()
	{
		XTextView lblNoEntrySelected = new();
		lblNoEntrySelected.TextAlign = XContentAlignment.TopCenter;
		lblNoEntrySelected.Padding = lblNoEntrySelected.Padding.WithTopSetTo(0);
		lblNoEntrySelected.BindTextTo(_pageModel, nameof(EditGameResultsPageModel.NoEntrySelectedMessage));
		lblNoEntrySelected.BindVisibleTo(_pageModel, nameof(EditGameResultsPageModel.PlayerEntryVisible), XConverters.NotTrue);

		EditPlayerResultsView playerResultsView = new EditPlayerResultsView(_pageModel.PlayerResultsViewModel);
		playerResultsView.Add(Theme.Divider());
		playerResultsView.Add(EditGameResultsCommon.NewPrizeTotalsSection(_pageModel));
		playerResultsView.Add(Theme2.EndOfPageBorder());

		playerResultsView.BindVisibleTo(_pageModel, nameof(EditGameResultsPageModel.PlayerEntryVisible));

		XTableLayoutView layout = new();
		layout.SetCellView(0, 0, lblNoEntrySelected);
		layout.SetCellView(1, 0, playerResultsView);

		return layout;
	}

	/// <summary>
	/// Returns silently while busy. Otherwise it asks for confirmation, deletes the entry through
	/// the model and selects whichever entry the model returns; a null result leaves the selection
	/// as it is. The finally block clears IsBusy on every path, including early returns.
	/// </summary>
	public async Task OnDeleteEntryAsync()
	{
		if (IsBusy)
			return;

		IsBusy = true;
		try
		{
			var playerEntry = _pageModel.SelectedPlayerEntry;
			// With no selected entry, the assertion fails and the handler exits.
			if (!XLog.AssertNotNull(playerEntry, nameof(playerEntry)))
				return;

			if (await XMessageBox.ShowMessageAsync($"Remove '{playerEntry.DisplayName}' from game results?", "Delete Entry", XMessageBoxButtons.YesNo))
			{
				var selectEntry = await _pageModel.DeletePlayerEntryAsync(playerEntry);
				if (selectEntry is not null)
				{
					await _listViewAdapter.WaitForSyncToFinish();
					_listViewAdapter.SelectedItem = selectEntry;
				}
			}
		}
		finally
		{
			IsBusy = false;
		}
	}

	/// <summary>
	/// Opens the player picker and adds the chosen player as a new entry, passing false for rebuy.
	/// Cancelling the picker (a null result) changes nothing. Unlike delete, a busy call is logged
	/// as an assertion failure.
	/// </summary>
	public async Task OnAddEntryAsync()
	{
		if (!XLog.Assert(!IsBusy, "!" + nameof(EditGameResultsPlayersTab) + "." + nameof(IsBusy)))
			return;

		// The picker dialog is created on first use and reused for later adds.
		_selectDatabasePlayerDialog ??= new(_pageModel.PlayerDatabase);

		IsBusy = true;
		try
		{
			var playerTemplate = await _selectDatabasePlayerDialog.SelectPlayer();
			if (playerTemplate is null)
				return;

			var playerEntry = await _pageModel.AddPlayerEntryAsync(playerTemplate, false);
			if (playerEntry is not null)
			{
				await _listViewAdapter.WaitForSyncToFinish();
				_listViewAdapter.SelectedItem = playerEntry;
			}
		}
		finally
		{
			IsBusy = false;
		}
	}

	/// <summary>
	/// Adds a rebuy by reusing the selected entry's player as the template and passing true. It
	/// returns without changes when no entry is selected or the entry has no player.
	/// </summary>
	public async void OnAddRebuyAsync()
	{
		if (!XLog.Assert(!IsBusy, "!" + nameof(EditGameResultsPlayersTab) + "." + nameof(IsBusy)))
			return;

		IsBusy = true;
		try
		{
			var playerTemplate = _pageModel.SelectedPlayerEntry?.PlayerStatus?.GetPlayerOrNull();
			if (playerTemplate is null)
				return;

			var playerEntry = await _pageModel.AddPlayerEntryAsync(playerTemplate, true);
			if (playerEntry is not null)
			{
				await _listViewAdapter.WaitForSyncToFinish();
				_listViewAdapter.SelectedItem = playerEntry;
			}
		}
		finally
		{
			IsBusy = false;
		}
	}
}
#endregion

#region class EditGameResultsSetupTab
/// <summary>
/// A vertically scrolling stack of the info section, the money amounts, a Prizes heading, the
/// shared totals section and an end border, shown in the order they are added.
/// </summary>
public class EditGameResultsSetupTab : XLinearLayoutView
{
	private readonly EditGameResultsPageModel _pageModel;

	public EditGameResultsSetupTab(EditGameResultsPageModel pageModel)
	{
		_pageModel = pageModel;

		VerticalScrolling = true;

		AddInfoSection();
		AddMoneyAmountsSection();

		Add(Theme2.HeadingDivider("Prizes"));
		Add(EditGameResultsCommon.NewPrizeTotalsSection(_pageModel));

		Add(Theme2.EndOfPageBorder());
	}

	private void AddInfoSection()
	{
		var dateSection = new XDatePickerView();
		dateSection.MarginsAll = 12;
		dateSection.BindToSource(nameof(XDatePickerView.SelectedDate), _pageModel, nameof(EditGameResultsPageModel.EditGameStartDate));

		var txtTitleEdit = Theme2.EditBox(_pageModel, nameof(EditGameResultsPageModel.EditGameTitle));
		txtTitleEdit.WidthFillParent = true;
		txtTitleEdit.Margins = new(12, 0, 12, 12);
		txtTitleEdit.WordWrap = true;

		XTableLayoutView layout = new();
		layout.WidthFillParent = true;
		layout.SetCellView(0, 0, Theme.Label("Date:"), XContentAlignment.MiddleLeft);
		layout.SetCellView(0, 1, dateSection, XContentAlignment.MiddleLeft);
		layout.SetCellView(1, 0, Theme.Label("Title:"), XContentAlignment.TopLeft);
		layout.SetCellView(1, 1, txtTitleEdit);
		layout.SetColumnWidths(-1, -2);

		Add(layout);
	}

	/// <summary>
	/// Builds a four-column table of label, editor, count and total, with a header in row 0. Each
	/// AddIntField call appends the next row, so the call order sets the row order.
	/// </summary>
	private void AddMoneyAmountsSection()
	{
		Add(Theme2.Divider());
		XTableLayoutView layout = new();

		layout.SetCellView(0, 0, Theme2.BoldText("Money"), XContentAlignment.MiddleLeft);
		layout.SetCellView(0, 2, new XTextView("Count"), XContentAlignment.MiddleRight);
		layout.SetCellView(0, 3, new XTextView("Total"), XContentAlignment.MiddleRight);

		AddIntField("Buy-in:", nameof(EditGameResultsPageModel.BuyinAmount), nameof(EditGameResultsPageModel.EntryCount), nameof(EditGameResultsPageModel.TotalBuyinsAmount));
		AddIntField("Rebuy:", nameof(EditGameResultsPageModel.RebuyAmount), nameof(EditGameResultsPageModel.RebuyCount), nameof(EditGameResultsPageModel.TotalRebuysAmount));
		AddIntField("Add-on:", nameof(EditGameResultsPageModel.AddOnAmount), nameof(EditGameResultsPageModel.AddOnCount), nameof(EditGameResultsPageModel.TotalAddOnsAmount));
		AddIntField("Bounty:", nameof(EditGameResultsPageModel.BountyAmount), nameof(EditGameResultsPageModel.BountyCount), nameof(EditGameResultsPageModel.TotalBountiesAmount));
		// An empty label with SubtractBounties produces a checkbox row with no count or total
		// cell.
		AddIntField("", nameof(EditGameResultsPageModel.SubtractBounties));
		AddIntField("Extra:", nameof(EditGameResultsPageModel.ExtraAmount), nameof(EditGameResultsPageModel.ExtrasCount), nameof(EditGameResultsPageModel.TotalExtrasAmount));
		// A second row for ExtrasCount that edits the count directly with a 0 to 2000 spinner.
		AddIntField("Extra Count:", nameof(EditGameResultsPageModel.ExtrasCount));
		// Table fees pass no count, so the total cell shows TableFees itself through
		// FormatIntAsNegative (30 shows as "-30") and is hidden while the fee is zero.
		AddIntField("Table Fees:", nameof(EditGameResultsPageModel.TableFees), null, nameof(EditGameResultsPageModel.TableFees), FormatIntAsNegative);
		Add(layout);

		// Picks the editor by property name: a checkbox for SubtractBounties, a plain integer
		// spinner for ExtrasCount, and a money spinner for every other property.
		void AddIntField(string label, string intPropertyName, string? intCountPropertyName = null, string? intTotalPropertyName = null, Func<object, object>? formatter = null)
		{
			var lblLabel = Theme.Label(label);
			// Labels of 12 characters or more get a smaller font. "Extra Count:" has exactly 12,
			// while "Table Fees:" has 11 and keeps the normal size.
			if (label.Length >= 12)
				lblLabel.FontSize *= 0.9f;

			XView view;
			if (intPropertyName == nameof(EditGameResultsPageModel.SubtractBounties))
				view = Theme2.Checkbox("Subtract bounties", _pageModel, intPropertyName);
			else if (intPropertyName == nameof(EditGameResultsPageModel.ExtrasCount))
				view = Theme2.NumericUpDownInt(0, 2000, 1, _pageModel, intPropertyName);
			else
				view = Theme2.NumericUpDownMoneyInt(XPayoutCalculatorModel.MoneyAmounts, _pageModel, intPropertyName);

			// The current row count is the index just past the rows set so far, so the new field
			// lands under them.
			var row = layout.RowCount;
			layout.SetCellView(row, 0, lblLabel, XContentAlignment.MiddleLeft);
			layout.SetCellView(row, 1, view);

			if (intCountPropertyName is not null)
			{
				XTextView lblCount = Theme.Label("");
				lblCount.Padding = new(6, 3);
				lblCount.BindTextTo(_pageModel, intCountPropertyName, XConverters.FormatInt);
				lblCount.BindVisibleTo(_pageModel, intCountPropertyName, TrueIfNotZero);
				layout.SetCellView(row, 2, lblCount, XContentAlignment.MiddleRight);
			}

			if (intTotalPropertyName is not null)
			{
				XTextView moneyAmount = EditGameResultsCommon.NewMoneyTextView();
				moneyAmount.BindTextTo(_pageModel, intTotalPropertyName, formatter ?? TourneyStatusSummaryView.FormatMoneyAmount);
				// The total is hidden when its count is zero or, with no count, when the total
				// itself is zero.
				moneyAmount.BindVisibleTo(_pageModel, intCountPropertyName ?? intTotalPropertyName, TrueIfNotZero);
				// Only the bounty total changes colour with its value, and it is highlighted only
				// when negative. Every other total keeps the money colour.
				if (intTotalPropertyName == nameof(EditGameResultsPageModel.TotalBountiesAmount))
					moneyAmount.BindToSource(nameof(XView.BackColor), _pageModel, intTotalPropertyName, EditGameResultsCommon.IntToBountyAmountBackColor);
				else
					moneyAmount.BackColor = EditGameResultsCommon.MoneyAmountBackColor;
				layout.SetCellView(row, 3, moneyAmount, XContentAlignment.MiddleRight);
			}
		}
	}

	/// <summary>
	/// Negates and formats the value: the int 1500 becomes "-1,500" through N0 in the current
	/// culture. XDecimal values are negated through double and rebuilt before formatting. Null or
	/// any other type gives an empty string.
	/// </summary>
	public static string FormatIntAsNegative(object? obj)
	{
		if (obj is null)
			return "";

		if (obj is int intValue)
			return (-intValue).ToString("N0");

		if (obj is XDecimal<DecimalParams0> d0Value)
			return new XDecimal<DecimalParams0>(-(double)d0Value).ToFormattedString(false);

		if (obj is XDecimal<DecimalParams2> d2Value)
			return new XDecimal<DecimalParams2>(-(double)d2Value).ToFormattedString(false);

		return "";
	}

	/// <summary>
	/// Visibility converter: true for a non-zero int or XDecimal, and false for zero, null or any
	/// other type.
	/// </summary>
	public static object TrueIfNotZero(object? obj)
	{
		if (obj is null)
			return false;

		if (obj is int intValue)
			return intValue != 0;

		if (obj is XDecimal<DecimalParams0> d0Value)
			return d0Value != 0;

		if (obj is XDecimal<DecimalParams2> d2Value)
			return d2Value != 0;

		return false;
	}
}
#endregion

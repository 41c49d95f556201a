/*
 * Builds the Quick Setup dialog as a two-column table, each row a label on the left and an option
 * list bound to a QuickSetupModel property on the right, followed by a chip-count preview, a
 * big-blind summary and a checkbox. Bindings carry changes: StartingStackSizes hides stacks not
 * offered for the chosen smallest chip, the format flags relabel chip values, and SmallestChip or
 * StartingStack changes recompute the preview counts and summary. OK runs the model's DoQuickSetup
 * inside a progress dialog's lifetime.
 */
using BrameVan.BlindsAreUp.Features.QuickSetup.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.QuickSetup.Views;

//======================================================================================================================
public class QuickSetupDialog : XDialogBox
{    
	public QuickSetupDialog(XPagesViewModel pages)
	{
		QuickSetupModel = new(pages);
		Caption = "Quick Setup";
		DialogView = CreateDialogView();
		Buttons = XMessageBoxButtons.Ok;
	}

	public readonly QuickSetupModel QuickSetupModel;
	
	public override void Show()
	{
		// Refreshes the preview on every show so it starts from the blinds model's current chip
		// list.
		UpdateChipListSection();
		base.Show();
	}

	private XView CreateDialogView()
	{
		// Each section call below appends one row, so rows appear in call order.
		_sectionsLayout = new XTableLayoutView
		{
			WidthFillParent = true,
		};
		_sectionsLayout.SetColumnWidths(-1, -2);
		
		AddOptionListSection(
			"Game\nType",
			QuickSetupModel.GameTypeStrings,
			QuickSetupModel.GameTypeValues,
			nameof(QuickSetupModel.GameType),
			minItemsPerRow: 2,
			itemTextScaleFactor: 0.9f
		);

		AddSectionDivider();
		
		AddOptionListSection(
			"Players",
			QuickSetupModel.NumberOfPlayersStrings,
			QuickSetupModel.NumberOfPlayersValues,
			nameof(QuickSetupModel.NumberOfPlayers)
		);

		AddOptionListSection(
			"Game\nLength",
			QuickSetupModel.GameLengthStrings,
			QuickSetupModel.GameLengthValues,
			nameof(QuickSetupModel.GameLengthMins)
		);

		AddOptionListSection(
			"Level\nLength",
			QuickSetupModel.LevelLengthStrings,
			QuickSetupModel.LevelLengthValues,
			nameof(QuickSetupModel.LevelLengthMins)
		);

		AddSectionDivider();

		// No names are given, so labels start as the values with thousands separators;
		// OnFormatChipValuesChanged then replaces them with FormatChipValue text.
		_smallestChipOptionList = AddOptionListSection(
			"Smallest\nChip",
			null,
			QuickSetupModel.SmallestChipValues,
			nameof(QuickSetupModel.SmallestChip),
			itemHeightGrowMode: 6,
			itemTextScaleFactor: 0.9f
		);

		// Lists every stack for every smallest chip; OnStartingStackSizesChanged shows only those
		// in the current StartingStackSizes.
		_startingStackOptionList = AddOptionListSection(
			"Starting\nStack",
			null,
			QuickSetupModel.StartingStackAllSizes,
			nameof(QuickSetupModel.StartingStack),
			minItemsPerRow: 6
		);

		AddOptionListSection(
			"Antes",
			QuickSetupModel.AnteStrings,
			QuickSetupModel.AnteValues,
			nameof(QuickSetupModel.AnteType)
		);
		
		AddSectionDivider();
		// Must come before the bindings below, since the format handler writes to _chipsCountsView
		// and _txtStartingStackBBs.
		AddChipListSection();
		AddSectionDivider();

		_dialogLayout = new XLinearLayoutView
		{
			Margins = new(0, 6, 0, 0),
			VerticalScrolling = true,
		};
		_dialogLayout.Add(_sectionsLayout);
		
		AddButtonOptionSection(_dialogLayout);

		// Filters the stack list before the dialog appears; the two Bind calls are paired with an
		// explicit call so the labels are formatted from the start.
		QuickSetupModel.BindAndRunNow(nameof(QuickSetupModel.StartingStackSizes), OnStartingStackSizesChanged);
		QuickSetupModel.Bind(nameof(QuickSetupModel.FormatChipValuesAsCurrency), OnFormatChipValuesChanged);
		QuickSetupModel.Bind(nameof(QuickSetupModel.FormatChipValuesAs100ths), OnFormatChipValuesChanged);
		OnFormatChipValuesChanged();
		
		return _dialogLayout;
	}


	private void AddSection(string text, XView contents)
	{
		XTextView viewText = new(text) {
			Margins = new(3, 0, 6, 0),
			Padding = new(3, 0),
			TextAlign = XContentAlignment.TopRight,
		};
		viewText.FontSize *= 0.8f;

		// Add title label in left cell and options view in right cell
		int rowIndex = _sectionsLayout.RowCount;
		_sectionsLayout.SetCellView(rowIndex, 0, viewText, XContentAlignment.MiddleRight);
		_sectionsLayout.SetCellView(rowIndex, 1, contents, XContentAlignment.MiddleLeft);
	}
	
	private void AddSectionDivider()
	{
		int leftMargin = 8;
		int rightMargin = 8;
		
		// Add a divider in both cells of a new row
		int rowIndex = _sectionsLayout.RowCount;
		_sectionsLayout.SetCellView(rowIndex, 0, Theme2.Divider(leftMargin, rightMargin));
		_sectionsLayout.SetCellView(rowIndex, 1, Theme2.Divider(leftMargin, rightMargin));
	}
	
	private OptionListView<T> AddOptionListSection<T>(string title, string[] optionNames, T[] optionValues, string modelPropertyName, 
		int minItemsPerRow = -1, int itemHeightGrowMode = -1, float itemTextScaleFactor = 1.0f)
	{
		OptionListView<T> optionsView = new()
		{
			Margins = new(0, 3),
			WrapContents = true,
		};
		
		// With names, label i shows optionNames[i] and selects optionValues[i], so optionValues
		// must be at least as long as optionNames; without names, each value formatted with N0 is
		// its own label.
		if (optionNames != null)
		{
			for (int i = 0; i < optionNames.Length; i++)
				optionsView.AddOptionItem(optionNames[i], optionValues[i], itemTextScaleFactor);
		}
		else
		{
			for (int i = 0; i < optionValues.Length; i++)
				optionsView.AddOptionItem($"{optionValues[i]:N0}", optionValues[i], itemTextScaleFactor);
		}
		optionsView.MakeItemsSameWidth(minItemsPerRow);
		optionsView.MakeItemsSameHeight(itemHeightGrowMode);
		// This binding is how a selection in the list reaches the named model property.
		optionsView.BindToSource(nameof(OptionListView<int>.SelectedOptionValue), QuickSetupModel, modelPropertyName);
		
		AddSection(title, optionsView);
		return optionsView;
	}
	
	private void OnStartingStackSizesChanged()
	{
		// Layout is suspended while visibility changes on each item and resumed once afterwards.
		_startingStackOptionList.SuspendLayout(null);
		
		int[] startingStackSizes = QuickSetupModel.StartingStackSizes;
		foreach (XView viewOption in _startingStackOptionList.ChildViews)
		{
			if (XLog.Assert(viewOption.HasProperty("OptionValue"), "OnStartingStackSizesChanged", nameof(OnStartingStackSizesChanged)))
			{
				int optionValue = viewOption.GetProperty("OptionValue", 0);
				// Example: with SmallestChip 25 only 3000, 5000 and 10000 stay visible.
				bool showOption = startingStackSizes.Contains(optionValue);
				viewOption.Visible = showOption;
			}
		}

		_startingStackOptionList.ResumeLayout(null);
	}
	
	/// <summary>
	/// Relabels both chip-value lists, passes the same flags to the preview, then rewrites the
	/// summary whose wording depends on them.
	/// </summary>
	private void OnFormatChipValuesChanged()
	{
		foreach (XView viewOption in _smallestChipOptionList.ChildViews)
		{
			int optionValue = viewOption.GetProperty("OptionValue", 0);
			viewOption.Text = QuickSetupModel.FormatChipValue(optionValue);
		}
		foreach (XView viewOption in _startingStackOptionList.ChildViews)
		{
			int optionValue = viewOption.GetProperty("OptionValue", 0);
			viewOption.Text = QuickSetupModel.FormatChipValue(optionValue);
		}
		_chipsCountsView.SetFormattingOptions(
			QuickSetupModel.FormatChipValuesAsCurrency, 
			QuickSetupModel.FormatChipValuesAs100ths);
		UpdateStartingStackBigBlindsText();
	}
	
	private void AddChipListSection()
	{
		_chipsCountsView = new();
		_chipsCountsView.ChipList = QuickSetupModel.ChipList;
		AddSection("Starting\nChips", _chipsCountsView);
		
		_txtStartingStackBBs = new();
		_txtStartingStackBBs.Padding = new(6, 0, 6, 0);
		_txtStartingStackBBs.FontSize *= 0.8f;
		_txtStartingStackBBs.WordWrap = false;
		AddSection("", _txtStartingStackBBs);
		
		// Either change recomputes the preview; BindAndRunNow also fills it once now.
		_chipsCountsView.BindAndRunNow(QuickSetupModel, nameof(QuickSetupModel.SmallestChip), UpdateChipListSection);
		_chipsCountsView.BindAndRunNow(QuickSetupModel, nameof(QuickSetupModel.StartingStack), UpdateChipListSection);
	}
	
	private void UpdateChipListSection()
	{
		// Update chip list
		QuickSetupModel.UpdateChipList();
		
		// Calc chip counts from starting stack and chip list
		int[] chipValues = QuickSetupModel.ChipList.GetSelectedChipValues().ToArray();
		int[] chipCounts = QuickSetupModel.CalcStartingStackChipCounts(QuickSetupModel.StartingStack, chipValues);
		
		// Update chip counts view
		_chipsCountsView.ChipCounts.Clear();
		if (chipCounts != null)
		{
			for (int i = 0; i < chipValues.Length; i++)
			{
				if (i < chipCounts.Length)
					_chipsCountsView.ChipCounts[chipValues[i]] = chipCounts[i];
			}
		}
		_chipsCountsView.UpdateChipDisplayDelayed();
		
		// Update label
		UpdateStartingStackBigBlindsText();
	}
	
	private void UpdateStartingStackBigBlindsText()
	{
		long startingStack = QuickSetupModel.StartingStack;
		long startingSmallBlind = QuickSetupModel.SmallestChip;
		// The starting small blind is the smallest chip and the big blind twice that; the asserts
		// below stop a zero or negative value before the division.
		long startingBigBlind = startingSmallBlind * 2;
		
		if (!XLog.Assert(startingStack > 0, $"startingStack={startingStack}", nameof(UpdateStartingStackBigBlindsText)))
			return;
		if (!XLog.Assert(startingSmallBlind > 0, $"startingSmallBlind={startingSmallBlind}", nameof(UpdateStartingStackBigBlindsText)))
			return;
		
		string bbsText = QuickSetupModel.FormatChipValue(startingBigBlind);
		string stackText = QuickSetupModel.FormatChipValue(startingStack);
		// " chips" is added only for plain chip formatting, not for currency or hundredths.
		if (!QuickSetupModel.FormatChipValuesAsCurrency && !QuickSetupModel.FormatChipValuesAs100ths)
		{
			stackText += " chips";
		}
		// Whole big blinds, truncated: stack 5000 with chip 25 gives big blind 50 and 100 Big
		// Blinds; 5010 still gives 100.
		int bbs = (int)(startingStack / startingBigBlind);
		_txtStartingStackBBs.Text = $"Starting Big Blind = {bbsText}\nStarting Stack {stackText} = {bbs} Big Blinds";
	}
	
	private void AddButtonOptionSection(XLinearLayoutView dialogLayout)
	{
		XCheckboxView cbShowButtonOnRunTourneyScreen = Theme2.Checkbox(
			"Show button on Run Tourney screen",
			QuickSetupModel.RunTourneyPageModel,
			nameof(QuickSetupModel.RunTourneyPageModel.ShowQuickSetupButton)
		);
		cbShowButtonOnRunTourneyScreen.FontSize *= 0.9f;
		dialogLayout.Add(cbShowButtonOnRunTourneyScreen);
	}

	//----------------------------------------------------------------------------

	public override async void OnOkClicked()
	{
		// The using declaration disposes the progress dialog only when the method ends, after
		// DoQuickSetup and the 1000 delay have both finished.
		base.OnOkClicked();
		
		using XProgressDialogBox progressDialog = new("Quick Setup", "Configuring...");
		await QuickSetupModel.DoQuickSetup();
		await Task.Delay(1000);
	}
	
	//----------------------------------------------------------------------------
	// Member variables
	//----------------------------------------------------------------------------
	
	private XLinearLayoutView _dialogLayout;
	private XTableLayoutView _sectionsLayout;
	private XChipsCountsView _chipsCountsView;
	/// <summary>
	/// Kept so the format handler can relabel these lists and the stack list can be filtered.
	/// </summary>
	private OptionListView<int> _smallestChipOptionList;
	private OptionListView<int> _startingStackOptionList;
	private XTextView _txtStartingStackBBs;
}

/*
 * Shows the current tournament settings next to the list of saved custom schedules, and saves
 * those settings somewhere. The user can add them as a new schedule or overwrite the selected one;
 * a selected schedule can also be deleted. The constructor builds the five read-only sections
 * once. Each time the page appears, ShowCurrentTourneySettings takes BlindsModel.BlindSchedule
 * into _scheduleCurrentSettings and fills those sections. Button state depends only on the list
 * selection. Replace and Add New save from _scheduleCurrentSettings, then raise the model and
 * manager change notifications.
 */
using System;
using System.ComponentModel;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Selection;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.SubPages;

public class SaveTourneyPage : XPageBaseView
{
	private ScheduleListView _scheduleListView;
    
	private XView _btnDelete;
	private XView _btnReplace;
	private XView _btnAddNew;
	
	private XTextView _txtTourneyTitle;
	private XTextView _txtTourneyDescription;
	private XTextView _txtChipStacksInfo;
	private XChipsDisplaySummaryView _chipListSummaryView;
	private XTextView _txtChipListMissingMessage;
	private ScheduleSummaryTable _scheduleSummaryTable;
	private XTextView _txtMoneyAndPrizesInfo;
	
	/// <summary>
	/// Reference to BlindsModel.BlindSchedule taken in ShowCurrentTourneySettings; Replace and Add
	/// New read it, so they depend on the page having appeared.
	/// </summary>
	private XBlindSchedule _scheduleCurrentSettings;

	//--------------------------------------------------------------------------

	public SaveTourneyPage(XPageViewType pageType, XPagesViewModel pagesViewModel)
		: base(pageType, pagesViewModel)
	{
		Title = "Save Tournament Settings";

		//-- Prepare Save List --

		var saveToLabel = Theme2.NewColumnHeading("Save To");

		// Built-in schedules are hidden, so only custom saves can be chosen as targets.
		_scheduleListView = new ScheduleListView(BlindsModel.ScheduleManager, true, false);
		_scheduleListView.EmptyListMessage = "(No previous saves)";
		_scheduleListView.Padding = new XThickness(1, 1, 1, 0);
		// Only selection changes are acted on, in the handler below.
		_scheduleListView.PropertyChanged += _scheduleListView_PropertyChanged;
		
		saveToLabel.BorderColor = _scheduleListView.BackColor;
		saveToLabel.Borders = new XThickness(0, 0, 1, 0);

		//-- Prepare Current Settings --

		var currentSettingsLabel = Theme2.NewColumnHeading("Current Settings");

		var settingsLayout = new XLinearLayoutView();
		settingsLayout.VerticalScrolling = true;
		// Each section method creates the fields it adds, so all of them must run before
		// ShowCurrentTourneySettings writes to those fields.
		AddSection_TourneyInfo(settingsLayout);
		AddSection_ChipStacks(settingsLayout);
		AddSection_ChipList(settingsLayout);
		AddSection_BlindLevels(settingsLayout);
		AddSection_MoneyAndPrizes(settingsLayout);
		settingsLayout.Add(Theme2.EndOfPageBorder(12));

		//-- Prepare Page --
		
		var pageLayout = new XTableLayoutView();
		pageLayout.SetCellView(0, 0, saveToLabel);
		pageLayout.SetCellView(0, 1, currentSettingsLabel);
		pageLayout.SetCellView(1, 0, _scheduleListView);
		pageLayout.SetCellView(1, 1, settingsLayout);
		pageLayout.SetRowHeights(new float[] { -1, -2 });
		pageLayout.SetColumnWidths(new float[] { 2, 3 });

		// Keeps Delete and Replace in step when saves are added or removed.
		BlindsModel.ScheduleManager.ScheduleListChanged +=
			(_, _) => UpdateButtonBar();

		ContentView = pageLayout;
	}

	//  Load  ------------------------------------------------

	public override void OnAppearing()
	{
		base.OnAppearing();

		ShowCurrentTourneySettings();
	}

	//  Bottom Bar  ------------------------------------------

	protected override void InitButtonBarButtons()
	{
		ButtonBar.AddEmptyNarrowSpace();

		_btnDelete = ButtonBar.AddSmallImageButton("Delete", "TrashAlt.png", null);
		ButtonBar.AddEmptySpace();

		_btnReplace = ButtonBar.AddImageButton("Replace", "Replace.png", null);
		ButtonBar.AddEmptyNarrowSpace();

		_btnAddNew = ButtonBar.AddImageButton("Add New", "Save.png", null);
		ButtonBar.AddEmptySpace();
	}

	private void UpdateButtonBar()
	{
		// Built-in schedules can't be deleted, even when one is selected.
		_btnDelete.Enabled = _scheduleListView.SelectedSchedule != null 
			&& !_scheduleListView.SelectedSchedule.IsInternalSchedule;
		
		// Replace needs only a selection; Add New is never disabled.
		_btnReplace.Enabled = _scheduleListView.SelectedSchedule != null;
	}

	protected override void OnButtonBarClicked(XView v)
	{
		// No selection check here; Delete and Replace each check the selection themselves.
		if (v == _btnDelete)
			DoDelete();
		else if (v == _btnReplace)
			DoReplaceSchedule();
		else if (v == _btnAddNew)
			DoAddNewSchedule();
	}
	
	//  SetupUI  ---------------------------------------------
	
	private void AddSection_TourneyInfo(XLinearLayoutView settingsLayout)
	{
		_txtTourneyTitle = Theme2.Text();
		_txtTourneyDescription = Theme2.Text();
		
		settingsLayout.Add(Theme2.Heading("Title"));
		settingsLayout.Add(_txtTourneyTitle);
		settingsLayout.Add(Theme2.Heading("Description"));
		settingsLayout.Add(_txtTourneyDescription);
	}
	
	private void AddSection_ChipStacks(XLinearLayoutView settingsLayout)
	{
		_txtChipStacksInfo = Theme2.Text();

		settingsLayout.Add(Theme2.HeadingDivider("Chip Stacks"));
		settingsLayout.Add(_txtChipStacksInfo);
	}
	
	private void AddSection_ChipList(XLinearLayoutView settingsLayout)
	{
		_chipListSummaryView = new XChipsDisplaySummaryView();
		// Shown in place of the chip summary when there are no selected chips;
		// ShowCurrentTourneySettings toggles the two.
		_txtChipListMissingMessage = Theme2.Text("No chip values selected.");

		settingsLayout.Add(Theme2.HeadingDivider("Chip Set"));
		settingsLayout.Add(_chipListSummaryView);
		settingsLayout.Add(_txtChipListMissingMessage);
	}

	private void AddSection_BlindLevels(XLinearLayoutView settingsLayout)
	{
		_scheduleSummaryTable = new ScheduleSummaryTable();
		
		settingsLayout.Add(Theme2.HeadingDivider("Blinds Schedule"));
		settingsLayout.Add(_scheduleSummaryTable);
	}

	private void AddSection_MoneyAndPrizes(XLinearLayoutView settingsLayout)
	{
		_txtMoneyAndPrizesInfo = Theme2.Text();
		
		settingsLayout.Add(Theme2.HeadingDivider("Money and Prizes"));
		settingsLayout.Add(_txtMoneyAndPrizesInfo);
	}
	
	//  Event  -----------------------------
	
	private void _scheduleListView_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(_scheduleListView.SelectedSchedule))
			UpdateButtonBar();
	}

	//  Load  ------------------------------

	private void ShowCurrentTourneySettings()
	{
		// Runs before the null check, so the buttons are right even if the method returns early.
		UpdateButtonBar();
		
		_scheduleCurrentSettings = BlindsModel.BlindSchedule;
		// With no current schedule, the failure is logged and the sections keep their previous
		// text.
		if (!XLog.AssertArgumentNotNull(_scheduleCurrentSettings, nameof(_scheduleCurrentSettings))) return;

		//---

		_txtTourneyTitle.Text = _scheduleCurrentSettings.Name;
		_txtTourneyDescription.Text = _scheduleCurrentSettings.Description;

		//---
		
		if (_scheduleCurrentSettings.HasChipStacks)
		{
			// Without chip stacks, a fixed notice replaces the summary.
			_txtChipStacksInfo.Text = _scheduleCurrentSettings.GetChipStacksInfoString();
		}
		else
		{
			_txtChipStacksInfo.Text = "Schedule does not contain Chip Stack Sizes.";
		}

		// The summary appears only when a chip list exists and has chips selected. Otherwise its
		// schedule is cleared and the message is shown instead.
		if (_scheduleCurrentSettings.HasChipList 
			&& _scheduleCurrentSettings.ChipList.HasSelectedChips)
		{
			_chipListSummaryView.BlindSchedule = _scheduleCurrentSettings;
			_chipListSummaryView.Visible = true;
			_txtChipListMissingMessage.Visible = false;
		}
		else
		{
			_chipListSummaryView.BlindSchedule = null;
			_chipListSummaryView.Visible = false;
			_txtChipListMissingMessage.Visible = true;
		}

		//---

		_scheduleSummaryTable.ShowScheduleInfo(_scheduleCurrentSettings, null);

		//---

		_txtMoneyAndPrizesInfo.Text = _scheduleCurrentSettings.PayoutCalculatorModel.GetMoneyAndPrizesSummaryText(true);
	}

	//  Delete  ----------------------------

	private void DoDelete()
	{
		if (!XLog.AssertNotNull(_scheduleListView.SelectedSchedule, "_scheduleListView.SelectedSchedule")) return;

		var msgBox = new XMessageBox();
		msgBox.Caption = "Delete Schedule";
		msgBox.Buttons = XMessageBoxButtons.OkCancel;
		// The lambda reads the list's selection when OK is clicked.
		msgBox.OkClicked += (_,_) => BlindsModel.ScheduleManager.DeleteSchedule(_scheduleListView.SelectedSchedule);
		msgBox.Show("Delete '" + _scheduleListView.SelectedSchedule.Name + "' ?");
	}
	
	//  Replace  ---------------------------

	private async void DoReplaceSchedule()
	{
		// Logged and skipped when nothing is selected.
		if (!XLog.AssertNotNull(_scheduleListView.SelectedSchedule, nameof(_scheduleListView.SelectedSchedule))) return;

		var result = await XMessageBox.ShowMessageAsync(
			"Replace this Schedule:\n\"" + _scheduleListView.SelectedSchedule.Name 
			+ "\"\n\nwith the current tournament settings?", 
			"Replace Schedule?", XMessageBoxButtons.OkCancel);

		// Nothing changes unless the user confirms.
		if (result)
		{													  
			// Overwrites the selected schedule in place with the current settings and then saves
			// it. The two notifications let views of the model and of the schedule list refresh.
			_scheduleListView.SelectedSchedule.CopyAllFrom(_scheduleCurrentSettings);
			BlindsModel.ScheduleManager.SaveCustomSchedule(_scheduleListView.SelectedSchedule);

			BlindsModel.NotifyScheduleInfoChanged();
			BlindsModel.ScheduleManager.NotifyScheduleInfoChanged();
			
			XPlatform.NotificationMessage("Schedule Saved");
		}
	}
	
	//  Add New  ---------------------------

	private void DoAddNewSchedule()
	{
		// Copies the current settings into a newly saved schedule and selects it in the list.
		var newSchedule = BlindsModel.ScheduleManager.CopyScheduleAndSaveAsNew(_scheduleCurrentSettings);
		
		_scheduleListView.SelectedSchedule = newSchedule;
		// The current schedule then copies everything back from the new save, so the current
		// settings match the stored copy.
		BlindsModel.BlindSchedule.CopyAllFrom(newSchedule);
		
		// Both model notifications, the manager's notification and the save run after the
		// copy-back, so listeners and storage see the final state.
		BlindsModel.NotifyScheduleChanged();
		BlindsModel.NotifyScheduleInfoChanged();
	
		BlindsModel.ScheduleManager.NotifyScheduleInfoChanged();
		BlindsModel.SaveCurrentSchedule(true, true);
		
		// Redisplays, picking up anything the copy-back changed.
		ShowCurrentTourneySettings();

		XMessageBox.ShowMessage("New Tournament Settings added:\n\n\"" + newSchedule.Name + "\"", "Settings Added");
	}
}

/*
 * Lets the user pick a saved blind schedule and load chosen parts of it into the current
 * tournament. The left cell holds the schedule list. The right cell holds either the schedule's
 * sections or a "select" hint. Selection changes reach _schedule through the list's
 * PropertyChanged event, and ShowTourney then swaps the right cell and refreshes the buttons. Load
 * copies only the sections ticked in SettingsSelection and navigates back. Whether built-in
 * schedules are shown is saved in app settings.
 */
using System.ComponentModel;
using System.Linq;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.SubPages;

public class LoadTourneyPage : XPageBaseView
{
	private ScheduleListView _scheduleListView;
	private SettingsSelection _settingsSelection;
	private TourneySectionListView _tourneySectionListView;
	private XLinearLayoutView _tourneyInfoLayout;
	private XTextView _txtNoSelectionMessage;
	private XTableLayoutView _pageLayout;

	private XView _btnDelete;
	private XView _btnLoad;

	/// <summary>
	/// Mirror of the list's selected schedule, or null; the buttons and both actions read it rather
	/// than the list.
	/// </summary>
	private XBlindSchedule _schedule;

	//--------------------------------------------------------------------------

	public LoadTourneyPage(XPageViewType pageType, XPagesViewModel pagesViewModel)
		: base(pageType, pagesViewModel)
	{
		Title = "Load Tournament Settings";

		// The setting stores "show", while the list takes "hide", so the value is negated here and
		// again when it is saved.
		var defShow = XPlatform.AppSettings().GetBoolean("LoadTourney.ShowDefaultSettings", true);

		_scheduleListView = new ScheduleListView(BlindsModel.ScheduleManager, !defShow, true);
		_scheduleListView.PropertyChanged += _scheduleListView_PropertyChanged;

		_txtNoSelectionMessage = new XTextView("Select settings from the list");
		_txtNoSelectionMessage.TextAlign = XContentAlignment.TopCenter;
		_txtNoSelectionMessage.WidthFillParent = true;
		_txtNoSelectionMessage.ForeColor = System.Drawing.Color.Gray;
		_txtNoSelectionMessage.FontSize *= 0.9f;
		_txtNoSelectionMessage.Padding = _txtNoSelectionMessage.Padding.WithTopSetTo(9);
		
		// Ticking or unticking a section re-evaluates whether Load is enabled.
		_settingsSelection = new SettingsSelection("LoadTourney");
		_settingsSelection.SelectionChanged += UpdateButtonBar;

		_tourneySectionListView = new TourneySectionListView(_settingsSelection);

		_tourneyInfoLayout = new XLinearLayoutView();
		_tourneyInfoLayout.VerticalScrolling = true;
		_tourneyInfoLayout.Add(_tourneySectionListView);
		_tourneyInfoLayout.Add(Theme2.EndOfPageBorder(12));

		_pageLayout = new XTableLayoutView();
		_pageLayout.SetCellView(0, 0, _scheduleListView);
		_pageLayout.SetCellView(0, 1, _tourneyInfoLayout);
		_pageLayout.SetColumnWidths(new float[] { 2, 3 });

		// Refreshes the buttons whenever saved schedules are added or removed.
		BlindsModel.ScheduleManager.ScheduleListChanged +=
			(_, _) => UpdateButtonBar();

		ContentView = _pageLayout;
	}

	//  Load  ------------------------------------------------

	public override void OnAppearing()
	{
		base.OnAppearing();

		// Takes the list's current selection on each appearance, so the page is correct even when
		// no change event has fired.
		_schedule = _scheduleListView.SelectedSchedule;
		ShowTourney();
	}

	//  Bottom Bar  ------------------------------------------

	protected override void InitButtonBarButtons()
	{
		// Buttons are matched by reference in OnButtonBarClicked, so the returned views must be
		// kept in the fields.
		ButtonBar.AddEmptyNarrowSpace();

		_btnDelete = ButtonBar.AddSmallImageButton("Delete", "TrashAlt.png", null);
		ButtonBar.AddEmptySpace();

		ButtonBar.AddEmptySpace();

		_btnLoad = ButtonBar.AddImageButton("Load", "Load.png", null);
		ButtonBar.AddEmptySpace();
	}

	private void UpdateButtonBar()
	{
		// Built-in schedules can't be deleted. Load needs a schedule plus at least one ticked
		// section; for example, a custom schedule with nothing ticked enables Delete but not Load.
		_btnDelete.Enabled = _schedule != null && !_schedule.IsInternalSchedule;
		_btnLoad.Enabled = _schedule != null && _settingsSelection.IsAnySelected(_schedule);
	}

	protected override void OnButtonBarClicked(XView v)
	{
		// Clicks while nothing is selected are logged and ignored.
		if (!XLog.AssertNotNull(_schedule, nameof(_schedule))) return;

		if (v == _btnDelete)
			DoDelete();
		else if (v == _btnLoad)
			DoLoad();
	}

	//  Events  ----------------------------

	private void _scheduleListView_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName == nameof(_scheduleListView.SelectedSchedule))
		{
			_schedule = _scheduleListView.SelectedSchedule;
			ShowTourney();
		}
		else if (e.PropertyName == nameof(_scheduleListView.HideInternalSchedules))
		{
			// Saves the inverse of the list's hide flag, matching the read in the constructor.
			XPlatform.AppSettings().SetBoolean(
				"LoadTourney.ShowDefaultSettings", 
				!_scheduleListView.HideInternalSchedules
			);
		}
	}

	//  Load  ------------------------------

	private void ShowTourney()
	{
		// Batches the cell swap and the list refresh into one layout pass.
		SuspendLayout();

		UpdateButtonBar();

		if (_schedule == null)
		{
			// The detail layout is kept in its field and put back when a schedule is selected
			// again.
			_pageLayout.SetCellView(0, 1, _txtNoSelectionMessage);
		}
		else
		{
			// Filled before it is placed, so it is never shown with the previous schedule's
			// sections.
			_tourneySectionListView.ShowSchedule(_schedule);
			_pageLayout.SetCellView(0, 1, _tourneyInfoLayout);
		}

		ResumeLayout();
	}

	//  Delete  ----------------------------

	private void DoDelete()
	{
		if (!XLog.AssertNotNull(_schedule, nameof(_schedule))) return;

		var msgBox = new XMessageBox();
		msgBox.Caption = "Delete Schedule";
		msgBox.Buttons = XMessageBoxButtons.OkCancel;
		// The delete happens only on OK, and the lambda reads _schedule when OK is clicked, not
		// when the box opens.
		msgBox.OkClicked += (_, _) => BlindsModel.ScheduleManager.DeleteSchedule(_schedule);
		msgBox.Show("Delete '" + _schedule.Name + "' ?");
	}

	//  Load  ------------------------------

	private void DoLoad()
	{
		if (!XLog.AssertNotNull(_schedule, nameof(_schedule))) return;

		// Copies only the ticked sections of _schedule into BlindsModel.
		ScheduleOps.LoadSettings(_schedule, BlindsModel, _settingsSelection);

		XPlatform.NotificationMessage("Tournament Settings Loaded");
        ControlsViewModel.NavigateBack();
	}
}

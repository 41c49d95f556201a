/*
 * Builds a vertical preview of what a saved or imported tournament setup contains, one section per
 * kind of setting. Each section pairs a checkbox heading, bound to a flag on the
 * SettingsSelection, with a text or summary view. The constructor creates all sections once.
 * ShowSchedule then fills them from a schedule and hides those with no data. After that it
 * restyles the dividers so that only the first visible checkbox has no divider. The Display and
 * Alarm sections exist only when the selection is a SettingsSelectionImport.
 */
using System;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Money;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad
{
	public partial class TourneySectionListView : XLinearLayoutView
	{
		public TourneySectionListView(SettingsSelection settingsSelection)
		{
			_settingsSelection = settingsSelection;
			// The cast gives null for any other selection type, and that null decides whether the
			// Display and Alarm sections are built and updated.
			_importSettingsSelection = settingsSelection as SettingsSelectionImport;

			this.WidthFillParent = true;

			AddSections();
		}

		private void AddSections()
		{
			AddSection_TourneyInfo();
			AddSection_ChipStacks();
			AddSection_ChipList();
			AddSection_BlindsSchedule();
			AddSection_MoneyAndPrizes();

			if(_importSettingsSelection != null)
			{
				// Importing from XML.

				AddSection_DisplaySettings();
				AddSection_AlarmSettings();
			}
		}


		public void ShowSchedule(XBlindSchedule schedule)
		{
			// A null schedule is logged and nothing changes.
			if(!XLog.AssertNotNull(schedule, "schedule"))
				return;

			UpdateSection_TourneyInfo(schedule);
			UpdateSection_ChipStacks(schedule);
			UpdateSection_ChipList(schedule);
			UpdateSection_BlindsSchedule(schedule);
			UpdateSection_MoneyAndPrizes(schedule);

			if(_importSettingsSelection != null)
			{
				// Importing from XML.

				UpdateSection_DisplaySettings(schedule);
				UpdateSection_AlarmSettings(schedule);
			}

			// The first visible checkbox loses its divider and its top margin drops to 0. Every
			// later one gets a light divider and a top margin of 12. For example, if the schedule
			// has no name, the Tournament Info checkbox is hidden and the Chip Stacks checkbox
			// becomes the first one.
			bool firstCheckbox = true;
			Action<XCheckboxView> ApplyRemoveDivider = chk =>
			{
				if(firstCheckbox)
				{
					Theme2.RemoveDivider(chk);
					chk.Margins = chk.Margins.WithTopSetTo(0);
					firstCheckbox = false;
				}
				else
				{
					Theme2.ApplyLightDivider(chk);
					chk.Margins = chk.Margins.WithTopSetTo(12);
				}
			};

			foreach(var view in ChildViews)
			{
				// Hidden sections are skipped so that they do not take the "first checkbox" slot.
				if(!view.Visible)
					continue;

				// Every optional section except Tournament Info wraps its checkbox in a section
				// layout. The Tournament Info checkbox sits directly in this view, which the
				// branch below handles.
				if(view is XLayoutView)
				{
					// It's a section

					foreach(var child in (view as XLayoutView).ChildViews)
					{
						// This check matters for the Blinds Schedule section, whose container
						// stays visible while its checkbox is hidden.
						if(!child.Visible)
							continue;

						if(child is XCheckboxView)
						{
							// It's a checkbox -- should be the first child view of every section

							ApplyRemoveDivider(child as XCheckboxView);
						}
					}
				}
				else if(view is XCheckboxView)
				{
					// It's the one Tournament Info checkbox
					ApplyRemoveDivider(view as XCheckboxView);
				}
			}
		}



		#region AddSection Methods

		private void AddSection_TourneyInfo()
		{
			_txtTourneyTitle = Theme2.Text(null);
			_txtTourneyDescription = Theme2.Text(null);

			// When tourney info is not optional there is no checkbox, so
			// _chkTourneyNameDescription stays null and the selection flag is set; Update
			// checks for null before using it.
			if(_settingsSelection.TourneyInfoNotOptional)
			{
				// There is no checkbox to tick here, so the flag is forced on and this info is
				// always included.
				_settingsSelection.TournamentInfoSelected = true;
				this.Add(Theme2.Heading("Title"));
				this.Add(_txtTourneyTitle);
				this.Add(Theme2.Heading("Description"));
				this.Add(_txtTourneyDescription);
			}
			else
			{
				_chkTourneyNameDescription = NewCheckboxHeadingDivider("Tournament Info", "TournamentInfoSelected");
				this.Add(_chkTourneyNameDescription);
				this.Add(_txtTourneyTitle);
				this.Add(_txtTourneyDescription);
			}
		}
		private void UpdateSection_TourneyInfo(XBlindSchedule schedule)
		{
			// In the non-optional layout the title and description stay visible even when the
			// schedule has no name.
			if(!_settingsSelection.TourneyInfoNotOptional && !schedule.HasName)
			{
				_chkTourneyNameDescription.Visible = false;
				_txtTourneyTitle.Visible = false;
				_txtTourneyDescription.Visible = false;
			}
			else
			{
				// The checkbox exists only in the optional layout.
				if(_chkTourneyNameDescription != null)
					_chkTourneyNameDescription.Visible = true;
				_txtTourneyTitle.Visible = true;
				_txtTourneyDescription.Visible = true;

				_txtTourneyTitle.Text = schedule.Name;
				_txtTourneyDescription.Text = schedule.Description;
			}
		}

		private void AddSection_ChipStacks()
		{
			_chkChipStacks = NewCheckboxHeadingDivider("Chip Stacks", "ChipStacksSelected");
			_txtChipStacksInfo = Theme2.Text(null);
			_sectionChipStacks = Theme2.SectionLayout();

			_sectionChipStacks.Add(_chkChipStacks);
			_sectionChipStacks.Add(_txtChipStacksInfo);
			this.Add(_sectionChipStacks);
		}
		private void UpdateSection_ChipStacks(XBlindSchedule schedule)
		{
			// A schedule without chip stacks hides the whole section, checkbox included, so the
			// divider pass skips it.
			if(schedule.HasChipStacks)
			{
				_sectionChipStacks.Visible = true;
				_txtChipStacksInfo.Text = schedule.GetChipStacksInfoString();
			}
			else
			{
				_sectionChipStacks.Visible = false;
			}
		}

		private void AddSection_ChipList()
		{
			_chkChipList = NewCheckboxHeadingDivider("Chip Set", "ChipListSelected");
			_chipListSummaryView = new XChipsDisplaySummaryView();
			_sectionChipList = Theme2.SectionLayout();

			_sectionChipList.Add(_chkChipList);
			_sectionChipList.Add(_chipListSummaryView);
			this.Add(_sectionChipList);
		}
		private void UpdateSection_ChipList(XBlindSchedule schedule)
		{
			// A missing or empty chip list hides the section.
			if(schedule.HasNonEmptyChipList)
			{
				_sectionChipList.Visible = true;
				_chipListSummaryView.BlindSchedule = schedule;
			}
			else
			{
				_sectionChipList.Visible = false;
			}
		}

		private void AddSection_BlindsSchedule()
		{
			_chkLoadBlindsSchedule = NewCheckboxHeadingDivider("Blinds Schedule", "BlindsScheduleSelected");
			_scheduleSummaryTable = new ScheduleSummaryTable();
			_sectionBlindLevels = Theme2.SectionLayout();

			_sectionBlindLevels.Add(_chkLoadBlindsSchedule);
			_sectionBlindLevels.Add(_scheduleSummaryTable);
			this.Add(_sectionBlindLevels);
		}
		private void UpdateSection_BlindsSchedule(XBlindSchedule schedule)
		{
			// Unlike the other sections, this one hides its children rather than the container.
			if(schedule.HasAnyBlindLevels)
			{
				// The table is filled before it is made visible.
				_scheduleSummaryTable.ShowScheduleInfo(schedule);
				_chkLoadBlindsSchedule.Visible = true;
				_scheduleSummaryTable.Visible = true;
			}
			else
			{
				_chkLoadBlindsSchedule.Visible = false;
				_scheduleSummaryTable.Visible = false;
			}
		}

		private void AddSection_MoneyAndPrizes()
		{
			_chkLoadMoneyAndPrizes = NewCheckboxHeadingDivider("Money and Prizes", "MoneyAndPrizesSelected");
			_txtMoneyAndPrizesInfo = Theme2.Text(null);
			_sectionMoneyAndPrizes = Theme2.SectionLayout();

			_sectionMoneyAndPrizes.Add(_chkLoadMoneyAndPrizes);
			_sectionMoneyAndPrizes.Add(_txtMoneyAndPrizesInfo);
			this.Add(_sectionMoneyAndPrizes);
		}
		private void UpdateSection_MoneyAndPrizes(XBlindSchedule schedule)
		{
			// The summary text comes from the payout calculator, so the section shows only when
			// one is present.
			if(schedule.HasPayCalc)
			{
				_sectionMoneyAndPrizes.Visible = true;
				_txtMoneyAndPrizesInfo.Text = schedule.PayoutCalculatorModel.GetMoneyAndPrizesSummaryText(true);
			}
			else
			{
				_sectionMoneyAndPrizes.Visible = false;
			}
		}

		private void AddSection_DisplaySettings()
		{
			_chkLoadDisplaySettings = NewCheckboxHeadingDivider("Display Settings", "DisplaySettingsSelected");
			_txtDisplaySettingsInfo = Theme2.Text(null);
			_sectionDisplaySettings = Theme2.SectionLayout();

			_sectionDisplaySettings.Add(_chkLoadDisplaySettings);
			_sectionDisplaySettings.Add(_txtDisplaySettingsInfo);
			this.Add(_sectionDisplaySettings);
		}
		private void UpdateSection_DisplaySettings(XBlindSchedule schedule)
		{
			// This section exists only for an import selection. ShowSchedule calls this method
			// only in that case, so the assert catches any other caller.
			if(!XLog.AssertNotNull(_sectionDisplaySettings, "_sectionDisplaySettings"))
				return;

			// ModelSettings may be absent, so HasModelSettings is checked first, before any of its
			// members are read.
			if(schedule.HasModelSettings && schedule.ModelSettings.HasAnyDisplaySettings)
			{
				_txtDisplaySettingsInfo.Text = schedule.ModelSettings.DisplaySettingsSummary();
				_sectionDisplaySettings.Visible = true;
			}
			else
			{
				_sectionDisplaySettings.Visible = false;
			}
		}

		private void AddSection_AlarmSettings()
		{
			_chkLoadAlarmSettings = NewCheckboxHeadingDivider("Alarm Settings", "AlarmSettingsSelected");
			_txtAlarmSettingsInfo = Theme2.Text(null);
			_sectionAlarmSettings = Theme2.SectionLayout();

			_sectionAlarmSettings.Add(_chkLoadAlarmSettings);
			_sectionAlarmSettings.Add(_txtAlarmSettingsInfo);
			this.Add(_sectionAlarmSettings);
		}
		private void UpdateSection_AlarmSettings(XBlindSchedule schedule)
		{
			// Like the Display Settings update, this one runs only after AddSection_AlarmSettings
			// has built the section for an import selection.
			if(!XLog.AssertNotNull(_sectionAlarmSettings, "_sectionAlarmSettings"))
				return;

			// Same two-step check as Display Settings: both the model settings and some alarm
			// settings must exist.
			if(schedule.HasModelSettings && schedule.ModelSettings.HasAnyAlarmSettings)
			{
				_txtAlarmSettingsInfo.Text = schedule.ModelSettings.AlarmSettingsSummary();
				_sectionAlarmSettings.Visible = true;
			}
			else
			{
				_sectionAlarmSettings.Visible = false;
			}
		}

		#endregion


		#region Private

		private XCheckboxView NewCheckboxHeadingDivider(String text, String viewModelCheckedPropertyName)
		{
			var chk = Theme2.CheckboxHeading(text);
			// Binds the checkbox's Checked state to the named flag on the settings selection,
			// which is how each section's checkbox maps to what gets saved or loaded.
			chk.BindToSource("Checked", _settingsSelection, viewModelCheckedPropertyName);
			return chk;
		}

		#endregion
	}
}

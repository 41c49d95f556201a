/*
 * Builds the alarm settings page: an end-of-level panel, an early-warning panel and a
 * notifications panel, each backed by named properties on BlindsModel. The constructor shows a
 * loading message in a scrolling layout and binds every property that affects the panel summaries
 * to UpdateAlarmState. On first appearance, a background thread adds the sections through
 * AddSection and then posts UpdateAlarmState to the UI thread. The sound, vibrate and speech
 * builders receive model property names as strings, so both alarm panels share one set of methods.
 * One sound-picker dialog is built lazily and reused, and fields record which panel opened it
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Views.Pages
{
	/// <summary>
	/// View: This page allows the user to set their alarm options.
	/// </summary>
	public class AlarmsPage : BaseNavPage
	{
		//
		// It Begins
		//
		public AlarmsPage(XPagesViewModel controlsViewModel)
			: base("AlarmsPage", controlsViewModel)
		{
			Title = "Alarms and Announcements";

			// The page layout is the parent that every section method later appends its expandable
			// panel to, so it must exist before first appearance.
			_pageLayout = new XLinearLayoutView("PageLayout") { WidthFillParent = true, VerticalScrolling = true };
			AddLoadingMessage(_pageLayout);
			ContentView = _pageLayout;

			// The feature flag comes from the view model rather than the blinds model, but it
			// changes both the early-warning summary and its test button, so it drives the same
			// refresh.
			Bind(ControlsViewModel, "UserHasFeatureEarlyWarningAlarm", UpdateAlarmState);
			Bind(BlindsModel, "EndOfLevelAlarmEnabled", UpdateAlarmState);
			Bind(BlindsModel, "EndOfLevelAlarmSoundName", UpdateAlarmState);
			Bind(BlindsModel, "AlarmVibrate", UpdateAlarmState);
			Bind(BlindsModel, "AlarmSpeechEnabled", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmEnabled", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmSeconds", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmSoundName", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmVibrate", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmSpeechEnabled", UpdateAlarmState);
			// No section has been built yet, so both null checks in UpdateAlarmState skip
			// everything here; the call only matters once the panels exist.
			UpdateAlarmState();
			// AddEarlyWarningTimeSetting reads the first and last entries as its bounds (5 and
			// 300), so the array must be assigned before the page first appears.
			_earlyWarningSecondsValues = new [] { 5, 10, 15, 20, 30, 45, 60, 90, 120, 180, 240, 300 };
		}

		//
		// Called on background thread on first appearance, to create page content.
		//
		protected override void OnFirstAppearanceBackgroundThread()
		{
			// Each section method appends its panel to _pageLayout as its last step, so the order
			// of these calls is the order of the panels on the page.
			AddSection(_pageLayout, AddEndOfLevelAlarmSection);
			AddSection(_pageLayout, AddEarlyWarningAlarmSection);
			AddSection(_pageLayout, AddNotificationsSection);

			RemoveLoadingMessage(_pageLayout);
			// The section builders already refresh their own summaries, and this posted call
			// refreshes both once more on the UI thread after the loading message is removed.
			PostToUIThread(UpdateAlarmState);

			// Query system sounds on background thread so it is available quickly when the user wants to see them.
			XPlatform.Native.GetSystemSoundNames(XSystemSoundType.All, false);
		}

		//
		// Called on UI thread
		// 
		void UpdateAlarmState()
		{
			// Bindings can fire before the section is built, so the summary is only written once
			// the panel exists.
			if (_endOfLevelExpandableView != null)
			{
				// The test button is enabled when any of sound, vibrate or speech is switched on,
				// even if the device lacks vibrate or speech, whereas the summary below lists
				// those two only when the platform supports them.
				_btnTestEndOfLevel.Enabled = (bool)(BlindsModel.EndOfLevelAlarmEnabled != false || BlindsModel.AlarmVibrate == true || BlindsModel.AlarmSpeechEnabled == true);
				// Each active part appends "name, " and the trailing separator is trimmed at the
				// end; for example sound "Bell" with vibrate on and speech off gives "Bell,
				// Vibrate, ", which becomes "Bell, Vibrate".
				string summaryText = "";
				if (BlindsModel.EndOfLevelAlarmEnabled != false)
					summaryText += BlindsModel.EndOfLevelAlarmSoundName + ", ";
				if (BlindsModel.AlarmVibrate == true && XPlatform.Native.SupportsVibrate)
					summaryText += "Vibrate, ";
				if (BlindsModel.AlarmSpeechEnabled == true && XPlatform.Native.SupportsTextToSpeech)
					summaryText += "Speech, ";
				if (String.IsNullOrEmpty(summaryText))
					_endOfLevelExpandableView.SummaryText = "Off";
				else
					_endOfLevelExpandableView.SummaryText = summaryText.TrimEnd(',', ' ');
			}

			if (_earlyWarningExpandableView != null)
			{
				// Without the feature, or when the model reports no early-warning alarm, the
				// button is disabled and the summary reads "Off", whatever the individual settings
				// are.
				if (!ControlsViewModel.UserHasFeatureEarlyWarningAlarm || !BlindsModel.HasEarlyWarningAlarm)
				{
					_btnTestEarlyWarning.Enabled = false;
					_earlyWarningExpandableView.SummaryText = "Off";
				}
				else
				{
					_btnTestEarlyWarning.Enabled = BlindsModel.HasEarlyWarningAlarm;
					string summaryText = "";
					if (BlindsModel.EarlyWarningAlarmEnabled)
						summaryText += BlindsModel.EarlyWarningAlarmSoundName + ", ";
					if (BlindsModel.EarlyWarningAlarmVibrate && XPlatform.Native.SupportsVibrate)
						summaryText += "Vibrate, ";
					if (BlindsModel.EarlyWarningAlarmSpeechEnabled && XPlatform.Native.SupportsTextToSpeech)
						summaryText += "Speech, ";
					// The seconds prefix is added only when at least one part is active; with 30
					// seconds and sound "Bell" alone, the summary is "30 Secs, Bell".
					if (String.IsNullOrEmpty(summaryText))
						_earlyWarningExpandableView.SummaryText = "Off";
					else
						_earlyWarningExpandableView.SummaryText = String.Format("{0} Secs, ", BlindsModel.EarlyWarningAlarmSeconds) + summaryText.TrimEnd(',', ' ');
				}
			}
		}

		//
		// Called on UI thread
		// 
		void AddEndOfLevelAlarmSection()
		{
			XTableLayoutView panelTable;
			// The out parameter is the inner table that receives the test button, divider and the
			// sound, vibrate and speech sub-panels.
			_endOfLevelExpandableView = NewExpandablePanelView("End-of-Level Alarm", out panelTable);
			_endOfLevelExpandableView.BindToSource("Expanded", BlindsModel, "EndOfLevelAlarmSectionExpanded");
			// The button is kept in a field so UpdateAlarmState can enable or disable it as the
			// alarm settings change.
			_btnTestEndOfLevel = NewThinButton("End-of-Level Alarm", BlindsModel.SoundLevelChangeAlarmAndSpeech, XIconDrawMethods.DrawIconStart);
			panelTable.Add(_btnTestEndOfLevel);
			panelTable.SetCellAlignment(_btnTestEndOfLevel, XContentAlignment.MiddleCenter);
			panelTable.Add(Theme2.Divider(0));

			// Sound Settings
			AddSoundSettings(panelTable, "EndOfLevelAlarmEnabled", "EndOfLevelAlarmSoundName", "MaxAlarmLength", BlindsModel.SoundEndOfLevelAlarmSoundOnly);

			// Vibrate Settings
			AddVibrateSettings(panelTable, "AlarmVibrate", "AlarmVibrateNum", BlindsModel.EndOfLevelAlarmDoVibrate);

			// Speech Settings
			AddEndOfLevelSpeechSettings(panelTable);

			// Both the expandable view and its test button are assigned by now, so this fills in
			// the summary immediately instead of waiting for a property change.
			UpdateAlarmState();

			_pageLayout.Add(_endOfLevelExpandableView);
		}

		//
		// Called on UI thread
		// 
		void AddEarlyWarningAlarmSection()
		{
			XTableLayoutView panelTable;
			// Passes a subscription level, unlike the end-of-level section; the same level is
			// passed for the notifications section.
			_earlyWarningExpandableView = NewExpandablePanelView("Early Warning Alarm", out panelTable, AppSubscriptionLevel.NoAds);
			_earlyWarningExpandableView.BindToSource("Expanded", BlindsModel, "EarlyWarningAlarmSectionExpanded");
			// Plays the early-warning alarm through the model, and UpdateAlarmState enables it
			// only when the user has the early-warning feature and the model reports an
			// early-warning alarm.
			_btnTestEarlyWarning = NewThinButton("Early Warning Alarm", BlindsModel.SoundEarlyWarningAlarm, XIconDrawMethods.DrawIconStart);
			panelTable.Add(_btnTestEarlyWarning);
			panelTable.SetCellAlignment(_btnTestEarlyWarning, XContentAlignment.MiddleCenter);
			panelTable.Add(Theme2.Divider(0));

			// Early Warning Time
			AddEarlyWarningTimeSetting(panelTable);

			// Sound Settings
			AddSoundSettings(panelTable, "EarlyWarningAlarmEnabled", "EarlyWarningAlarmSoundName", "EarlyWarningMaxAlarmLength", BlindsModel.SoundEarlyWarningAlarmSoundOnly, "UserHasFeatureEarlyWarningAlarm");

			// Vibrate Settings
			AddVibrateSettings(panelTable, "EarlyWarningAlarmVibrate", "EarlyWarningAlarmVibrateNum", BlindsModel.EarlyWarningAlarmDoVibrate, "UserHasFeatureEarlyWarningAlarm");

			// Speech Settings
			AddEarlyWarningSpeechSettings(panelTable);

			// Enable/Disable the entire panel based on the user subscription level
			panelTable.BindToSource("Enabled", ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");

			// Called only after _btnTestEarlyWarning is set, because UpdateAlarmState uses the
			// button once this panel's view is non-null.
			UpdateAlarmState();

			_pageLayout.Add(_earlyWarningExpandableView);
		}

		//
		// Add the early warning time setting
		//
		XTableLayoutView AddEarlyWarningTimeSetting(XLayoutView parentPanel)
		{
			// Builds a numeric picker for EarlyWarningAlarmSeconds, indented 24 units and sized to
			// fit four digits.
			XNumericUpDownInt updEarlyWarningSeconds = new XNumericUpDownInt();
			updEarlyWarningSeconds.Margins = updEarlyWarningSeconds.Margins.WithLeftSetTo(24);
			updEarlyWarningSeconds.ValueMinimumContentWidth = XPlatform.MeasureText(Font, "1234").Width;
			// Minimum and maximum come from the ends of _earlyWarningSecondsValues, which is also
			// passed as the value list, so the list must stay sorted in ascending order for these
			// bounds to hold.
			updEarlyWarningSeconds.MinValue = _earlyWarningSecondsValues [0];
			updEarlyWarningSeconds.MaxValue = _earlyWarningSecondsValues [_earlyWarningSecondsValues.Length - 1];
			// 30 is assigned before the binding to EarlyWarningAlarmSeconds is set up on the next
			// lines.
			updEarlyWarningSeconds.Value = 30;
			updEarlyWarningSeconds.ValueList = _earlyWarningSecondsValues;
			updEarlyWarningSeconds.BindToSource("Value", BlindsModel, "EarlyWarningAlarmSeconds");
			updEarlyWarningSeconds.BindToSource("Enabled", ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");
			XTableLayoutView innerTable = XPageBaseView.NewPanelTable(true, true);
            innerTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
			innerTable.SetCellView(0, 0, Label("Seconds before\nend-of-level:"));
			innerTable.SetCellView(0, 1, updEarlyWarningSeconds);
			innerTable.SetColumnWidths(-1, -2);
			parentPanel.Add(innerTable);
			return innerTable;
		}

		//
		// Add the sound settings
		//
		void AddSoundSettings(XLayoutView parentPanel, string propertyAlarmEnabled, string propertyAlarmSoundName, string propertyMaxAlarmLength, Action onTestAlarmSound, string propertyUserHasFeature = null)
		{
			// The header checkbox is bound to the section's alarm-enabled property, and the same
			// property controls whether the inner panel is visible further down.
			XTableLayoutView panel = NewPanelTableWithCheckboxHeader("Sound", propertyAlarmEnabled);

			XCustomButton btnSound = new XCustomButton();
			btnSound.Margins = btnSound.Margins.WithLeftSetTo(12);
			// The lambda captures this section's property names and test action, so the shared
			// dialog is pointed at the right properties each time it opens.
			btnSound.Click += (s, e) => ShowSoundsListDialog(propertyAlarmEnabled, propertyAlarmSoundName, onTestAlarmSound);
			// The optional feature property, when given, gates the sound button, length control
			// and test button one by one; the end-of-level section passes none, so its controls
			// are not gated this way.
			if (propertyUserHasFeature != null)
				btnSound.BindToSource("Enabled", ControlsViewModel, propertyUserHasFeature);

			// Bound to the section's maximum-length property, created with arguments 1, 20 and 1;
			// the row label calls it seconds.
			XNumericUpDownInt numMaxAlarmLength = Theme2.NumericUpDownInt(1, 20, 1, BlindsModel, propertyMaxAlarmLength);
			numMaxAlarmLength.WidthFillParent = false;
			numMaxAlarmLength.ValueTextAlign = XContentAlignment.MiddleCenter;
			if (propertyUserHasFeature != null)
				numMaxAlarmLength.BindToSource("Enabled", ControlsViewModel, propertyUserHasFeature);

			XCustomButton btnTest = NewTestButton(onTestAlarmSound);
			if (propertyUserHasFeature != null)
				btnTest.BindToSource("Enabled", ControlsViewModel, propertyUserHasFeature);

			XTableLayoutView innerPanel = new XTableLayoutView();
			innerPanel.SetCellView(0, 0, Label("Selected sound:"));
			innerPanel.SetCellView(0, 1, btnSound);
			innerPanel.SetCellView(0, 2, btnTest);
			innerPanel.SetCellView(1, 0, Label("Maximum length:\n(seconds)"));
			innerPanel.SetCellView(1, 1, numMaxAlarmLength);
			innerPanel.SetColSpan(numMaxAlarmLength, 2);
			innerPanel.SetCellAlignment(numMaxAlarmLength, XContentAlignment.MiddleLeft);
			innerPanel.SetCellAlignment(btnTest, XContentAlignment.MiddleRight);
			innerPanel.SetCellAlignment(numMaxAlarmLength, XContentAlignment.MiddleLeft);
			innerPanel.WidthFillParent = true;
			innerPanel.SetColumnWidths(-1, -2, -1);
			// Hides the sound name, test button and length row while the alarm is off, leaving
			// only the checkbox header.
			Bind(BlindsModel, propertyAlarmEnabled, innerPanel, "Visible");
			// The button text is the chosen sound's name, which is also the text the dialog
			// searches for to preselect a radio button.
			Bind(BlindsModel, propertyAlarmSoundName, btnSound, "Text");
			panel.Add(innerPanel);

			// Add the panel
			parentPanel.Add(panel);
		}

		//
		// Show the sound selection dialog
		//
		XDialogBox ShowSoundsListDialog(string propertyAlarmEnabled, string propertyAlarmName, Action onTestAlarmSound)
		{
            // If the storage request does not return true, nothing is shown now; the callback
            // clears the cached dialog so it is rebuilt, then runs this method again with the same
            // arguments.
            if (!RequestReadExternalStorage (() =>
			{
				_soundsDialog = null;
				ShowSoundsListDialog(propertyAlarmEnabled, propertyAlarmName, onTestAlarmSound);
			}))
				return null;

			// The dialog and its radio group are built once and reused by both alarm sections.
			if (_soundsDialog == null)
				CreateSoundsDialog();

			// The property fields are set before CheckedIndex because changing the index fires the
			// change handler, which writes to _soundsDialogPropertyAlarmName; the loading flag
			// stops that handler from enabling the alarm or playing the sound.
			_soundsDialogLoading = true;
			_soundsDialogPropertyAlarmEnabled = propertyAlarmEnabled;
			_soundsDialogPropertyAlarmName = propertyAlarmName;
			_soundsDialogOnTestAlarmSound = onTestAlarmSound;
			// Preselects the radio button whose text matches the sound name currently stored in
			// the model property.
			_soundsDialogGroup.CheckedIndex = _soundsDialogGroup.IndexOf(BlindsModel.StringProperty(propertyAlarmName));
			_soundsDialogLoading = false;
			_soundsDialog.Show();
			return _soundsDialog;
		}

		void CreateSoundsDialog()
		{
			XLinearLayoutView layout = new XLinearLayoutView { VerticalScrolling = true, Padding = new XThickness(10, 0, 0, 0) };
			// The lambda below captures this local rather than its value, so each reassignment
			// before the next call makes it add a different list of sounds.
			List<string> soundNames = new List<string> (BlindsModel.AlarmOps.InternalAlarmSoundNames);
			Action<string> addSoundsRadioButton = (heading) =>
			{
				// A null or empty list adds neither a heading nor buttons, so sound categories the
				// platform does not provide leave no empty group.
				if (soundNames != null && soundNames.Count > 0)
				{
					layout.Add(Theme2.Heading(heading));
					foreach (string soundName in soundNames)
					{
						var radio = Theme2.RadioButton(soundName);
						radio.WidthFillParent = true;
						layout.Add(radio);
					}
				}
			};
			// The first list is the app's internal alarm sounds, followed by alarm, notification
			// (called System Sounds on Windows) and ringtone sounds.
			addSoundsRadioButton("Blinds Are Up! Media Sounds");
			soundNames = XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Alarm, true);
			addSoundsRadioButton("Alarm Sounds");
			soundNames = XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Notification, false);
			addSoundsRadioButton(XPlatform.IsWindows ? "System Sounds" : "Notification Sounds");
			soundNames = XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Ringtone, false);
			addSoundsRadioButton("Ringtones");

			_soundsDialogGroup = new XRadioButtonGroup();
			// The group is filled only after every list has been added, so its indices count
			// across all headings in page order, and those indices are what ShowSoundsListDialog
			// and the change handler use.
			_soundsDialogGroup.AddRadioButtonsFrom(layout);
			_soundsDialogGroup.CheckedViewChanged += (s, e) => _soundsDialogGroup_CheckedViewChanged(s);

			_soundsDialog = new XDialogBox();
			_soundsDialog.Caption = "Select Sound";
			_soundsDialog.DialogView = layout;
		}

		void _soundsDialogGroup_CheckedViewChanged(object sender)
		{
			// Stops any sound already playing so previews don't overlap when the user clicks
			// through the list.
			XPlatform.Native.StopSystemSound();

			// Set the correct sound name on the model
			XRadioButtonGroup radioButtonGroup = sender as XRadioButtonGroup;
			if (!XLog.AssertNotNull(radioButtonGroup, "radioButtonGroup"))
				return;
			int checkedIndex = radioButtonGroup.CheckedIndex;
			// The model stores the radio button's text, which the dialog later finds again by
			// matching this text.
			string alarmSoundName = radioButtonGroup.GetRadioButtonViewAt(checkedIndex).Text;
			// The name is always written, even while loading; in that case it is the same name
			// that was just used to pick the index.
			BlindsModel.SetProperty(_soundsDialogPropertyAlarmName, alarmSoundName);

			// Play the selected sound, and enable the alarm, unless just restoring state
			if (!BlindsModel.RestoringState && !_soundsDialogLoading)
			{
				BlindsModel.SetProperty(_soundsDialogPropertyAlarmEnabled, true);
				_soundsDialogOnTestAlarmSound();
			}
		}

		//
		// Add Vibrate settings.
		//
		void AddVibrateSettings(XLayoutView panelTable, string propertyAlarmVibrateEnabled, string propertyAlarmVibrateNum, Action doVibrate, string propertyUserHasFeature = null)
		{
			XTableLayoutView panel;
			// Without vibrate support, the panel is reduced to a disabled, unchecked header with
			// no property binding.
			if (XPlatform.Native.SupportsVibrate)
			{
				// Vibrate heading
				panel = NewPanelTableWithCheckboxHeader("Vibrate", propertyAlarmVibrateEnabled);

				// Vibrate options
				XLinearLayoutView vibrateLayout = new XLinearLayoutView();
				vibrateLayout.WidthFillParent = true;
				vibrateLayout.Orientation = XOrientation.Horizontal;
				vibrateLayout.WrapContents = true;
				vibrateLayout.Padding = vibrateLayout.Padding.WithLeftSetTo(24);
				// The radio order must match the integer order of AlarmVibrateType, because
				// CheckedIndex is cast straight to and from that enum.
				vibrateLayout.Add(new XRadioButtonView("Short"));
				vibrateLayout.Add(new XRadioButtonView("Long"));
				vibrateLayout.Add(new XRadioButtonView("Repeated"));
				var alarmVibrateGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(XBlindsModel.AlarmVibrateType)));
				alarmVibrateGroup.AddRadioButtonsFrom(vibrateLayout);
				// Starts from the stored vibrate type, falling back to Short when the model
				// returns that default.
				alarmVibrateGroup.CheckedIndex = (int)BlindsModel.GetProperty(propertyAlarmVibrateNum, XBlindsModel.AlarmVibrateType.Short);
				alarmVibrateGroup.CheckedViewChanged += (s, e) =>
				{
					// _loading is set while the model-to-view binding below updates the index, so
					// syncing from the model does not enable vibrate or make the device vibrate.
					if (_loading)
						return;
					try { BlindsModel.SetProperty(propertyAlarmVibrateNum, (XBlindsModel.AlarmVibrateType)alarmVibrateGroup.CheckedIndex); }
					catch (Exception) { }
					// A user choice switches vibrate on and runs the section's vibrate action as a
					// preview, but not while the model is restoring state.
					if (!BlindsModel.RestoringState)
					{
						BlindsModel.SetProperty(propertyAlarmVibrateEnabled, true);
						doVibrate();
					}
				};
				// Keeps the radio selection in step when the vibrate-type property changes
				// elsewhere; _loading is one field shared by both vibrate sections.
				Bind(BlindsModel, propertyAlarmVibrateNum, () =>
				{
					_loading = true;
					alarmVibrateGroup.CheckedIndex = (int)BlindsModel.GetProperty(propertyAlarmVibrateNum, XBlindsModel.AlarmVibrateType.Short);
					_loading = false;
				});

				// Test Vibrate Button
				XCustomButton btnTestVibrate = NewTestButton(doVibrate);
				if (propertyUserHasFeature != null)
					btnTestVibrate.BindToSource("Enabled", ControlsViewModel, propertyUserHasFeature);

				// Vibrate options and test button container
				XTableLayoutView sliderContainer = new XTableLayoutView();
				sliderContainer.WidthFillParent = true;
				sliderContainer.DefaultCellAlignment = XContentAlignment.MiddleLeft;
				sliderContainer.SetCellView(0, 0, vibrateLayout);
				sliderContainer.SetCellView(0, 1, btnTestVibrate);
				sliderContainer.SetColumnWidths(-2, -1);
				// The radio options and the test button are shown only while this section's
				// vibrate flag is on.
				Bind(BlindsModel, propertyAlarmVibrateEnabled, sliderContainer, "Visible");

				// Add to the panel
				panel.Add(sliderContainer);
			}
			else
			{
				// Vibrate heading
				panel = NewPanelTableWithCheckboxHeader("Vibrate - not available on this device");
			}

			// Add the panel
			panelTable.Add(panel);
		}

		//
		// Add Speech settings.
		//
		void AddEndOfLevelSpeechSettings(XLayoutView panelTable)
		{
			XTableLayoutView panel;
			if (XPlatform.Native.SupportsTextToSpeech)
			{
				// Speech Heading
				panel = NewPanelTableWithCheckboxHeader("Speech", "AlarmSpeechEnabled", false);


				XTableLayoutView speechTable = new XTableLayoutView();
				speechTable.WidthFillParent = true;
				speechTable.SetColumnWidths(-2, -1);
				speechTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
				// Each announcement takes two rows, a checkbox with a preview button and then an
				// edit box spanning both columns; rowNum moves the cursor down as rows are filled.
				int rowNum = 0;

				// Start of Tournament 

				XCheckboxView checkStartTournament = SpeechPartCheckbox("Start of tournament:", "AlarmSpeechStartTournamentEnabled");
				XCustomButton btnPreviewStartTourn = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakStartTournament());
				XTextEditView editStartTournament = EditBox("AlarmSpeechStartTournament");
				// Each text box and preview button is enabled only while its own part's checkbox
				// is checked.
				editStartTournament.BindToSource("Enabled", BlindsModel, "AlarmSpeechStartTournamentEnabled");
				btnPreviewStartTourn.BindToSource("Enabled", BlindsModel, "AlarmSpeechStartTournamentEnabled");

				speechTable.SetCellView(rowNum, 0, checkStartTournament);
				speechTable.SetCellView(rowNum, 1, btnPreviewStartTourn);
				rowNum++;
				speechTable.SetCellView(rowNum, 0, editStartTournament);
				speechTable.SetColSpan(rowNum, 0, 2);
				rowNum++;


				// Annouce New Level

				XCheckboxView checkNewLevel = SpeechPartCheckbox("New level:", "AlarmSpeechNewLevelEnabled");
				XCustomButton btnPreviewNewLevel = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakBlindsAreUp());
				XTextEditView editNewLevel = EditBox("AlarmSpeechNewLevel");
				editNewLevel.BindToSource("Enabled", BlindsModel, "AlarmSpeechNewLevelEnabled");
				btnPreviewNewLevel.BindToSource("Enabled", BlindsModel, "AlarmSpeechNewLevelEnabled");

				speechTable.SetCellView(rowNum, 0, checkNewLevel);
				speechTable.SetCellView(rowNum, 1, btnPreviewNewLevel);
				rowNum++;
				speechTable.SetCellView(rowNum, 0, editNewLevel);
				speechTable.SetColSpan(rowNum, 0, 2);
				rowNum++;


				// Blinds and Ante announcement

				XCheckboxView checkBlindsAre = SpeechPartCheckbox("Blinds and Ante:", "AlarmSpeechBlindAmountsEnabled");
				XCustomButton btnPreviewBlindsAre = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakBlindAmounts());
				btnPreviewBlindsAre.BindToSource("Enabled", BlindsModel, "AlarmSpeechBlindAmountsEnabled");

				speechTable.SetCellView(rowNum, 0, checkBlindsAre);
				speechTable.SetCellView(rowNum, 1, btnPreviewBlindsAre);
				rowNum++;

				XTextEditView editBlindAmountsIntro = EditBox("AlarmSpeechBlindAmountsIntro");
				editBlindAmountsIntro.Margins = editBlindAmountsIntro.Margins.WithBottomSetTo(3);
				editBlindAmountsIntro.BindToSource("Enabled", BlindsModel, "AlarmSpeechBlindAmountsEnabled");
				XTextEditView editAnteAmountIntro = EditBox("AlarmSpeechAnteAmountIntro");
				editAnteAmountIntro.BindToSource("Enabled", BlindsModel, "AlarmSpeechBlindAmountsEnabled");

				XTableLayoutView blindAmountsTable = new XTableLayoutView();
				blindAmountsTable.WidthFillParent = true;
				blindAmountsTable.Margins = blindAmountsTable.Margins.WithLeftSetTo(18);
				blindAmountsTable.SetColumnWidths(-1f, -2f);
				blindAmountsTable.SetCellView(0, 0, new XTextView("Blinds intro:"));
				blindAmountsTable.SetCellView(0, 1, editBlindAmountsIntro);
				blindAmountsTable.SetCellView(1, 0, new XTextView("Ante intro:"));
				blindAmountsTable.SetCellView(1, 1, editAnteAmountIntro);

				speechTable.SetCellView(rowNum, 0, blindAmountsTable);
				speechTable.SetColSpan(rowNum, 0, 2);
				rowNum++;

				// Break Announcement

				XCheckboxView checkBreakAnnounce = SpeechPartCheckbox("Break announcement:", "AlarmSpeechBreakAnnouncementEnabled");
				XCustomButton btnPreviewBreakAnnounce = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakBreakAnnouncement());
				XTextEditView editBreakAnnouncement = EditBox("AlarmSpeechBreakAnnouncement");
				editBreakAnnouncement.BindToSource("Enabled", BlindsModel, "AlarmSpeechBreakAnnouncementEnabled");
				btnPreviewBreakAnnounce.BindToSource("Enabled", BlindsModel, "AlarmSpeechBreakAnnouncementEnabled");

				speechTable.SetCellView(rowNum, 0, checkBreakAnnounce);
				speechTable.SetCellView(rowNum, 1, btnPreviewBreakAnnounce);
				rowNum++;
				speechTable.SetCellView(rowNum, 0, editBreakAnnouncement);
				speechTable.SetColSpan(rowNum, 0, 2);
				rowNum++;

				// Add panel and bind it's visibility to the enabled checkbox
				panel.Add(speechTable);
				// The whole list of announcement parts is hidden while the main speech checkbox is
				// off.
				Bind(BlindsModel, "AlarmSpeechEnabled", speechTable, "Visible");
			}
			else
			{
				// Passing a null property gives a disabled, unchecked, non-bold header, so the
				// missing feature is stated without being selectable.
				panel = NewPanelTableWithCheckboxHeader("Speech - not available on this device", null, false);
			}

			// Add the panel
			panelTable.Add(panel);
		}

		//
		// Add Speech settings.
		//
		void AddEarlyWarningSpeechSettings(XLayoutView panelTable)
		{
			XTableLayoutView panel;
			if (XPlatform.Native.SupportsTextToSpeech)
			{
				// Speech Heading
				panel = NewPanelTableWithCheckboxHeader("Speech", "EarlyWarningAlarmSpeechEnabled", false);

				XTableLayoutView speechTable = new XTableLayoutView();
				speechTable.WidthFillParent = true;
				speechTable.SetColumnWidths(-2, -1);
				speechTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
				int rowNum = 0;

				// Uses plain labels instead of checkboxes, so the two early-warning messages
				// cannot be switched on or off one by one; only the feature flag controls whether
				// they can be edited.
				XTextView lblEarlyWarning = SpeechPartLabel("Early Warning for end of Level:");
				XCustomButton btnPreviewStartTourn = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakEarlyWarningLevelAlarm());
				XTextEditView editEarlyWarning = EditBox("EarlyWarningAlarmLevelSpeech");
				editEarlyWarning.BindToSource("Enabled", ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");
				btnPreviewStartTourn.BindToSource("Enabled", ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");

				speechTable.SetCellView(rowNum, 0, lblEarlyWarning);
				speechTable.SetCellView(rowNum, 1, btnPreviewStartTourn);
				rowNum++;
				speechTable.SetCellView(rowNum, 0, editEarlyWarning);
				speechTable.SetColSpan(rowNum, 0, 2);
				rowNum++;


				XTextView lblEarlyWarningBreak = SpeechPartLabel("Early Warning for end of Break:");
				XCustomButton btnPreviewNewLevel = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakEarlyWarningBreakAlarm());
				XTextEditView editEarlyWarningBreak = EditBox("EarlyWarningAlarmBreakSpeech");
				editEarlyWarningBreak.BindToSource("Enabled", ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");
				btnPreviewNewLevel.BindToSource("Enabled", ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");

				speechTable.SetCellView(rowNum, 0, lblEarlyWarningBreak);
				speechTable.SetCellView(rowNum, 1, btnPreviewNewLevel);
				rowNum++;
				speechTable.SetCellView(rowNum, 0, editEarlyWarningBreak);
				speechTable.SetColSpan(rowNum, 0, 2);
				rowNum++;


				// Add panel and bind it's visibility to the enabled checkbox
				panel.Add(speechTable);
				// The early-warning messages are hidden while EarlyWarningAlarmSpeechEnabled is
				// off.
				Bind(BlindsModel, "EarlyWarningAlarmSpeechEnabled", speechTable, "Visible");
			}
			else
			{
				panel = NewPanelTableWithCheckboxHeader("Speech - not available on this device", null, false);
			}

			// Add the panel
			panelTable.Add(panel);
		}





		/// <summary>
		/// Builds a panel whose first child is a checkbox header; the default bottom border is
		/// removed when bottomBorder is false, as the speech panels request.
		/// </summary>
		XTableLayoutView NewPanelTableWithCheckboxHeader(string text, string propertyName = null, bool bottomBorder = true)
		{
			XTableLayoutView panel = XPageBaseView.NewPanelTable(true, true);
			if (!bottomBorder)
				panel.Borders = panel.Borders.WithBottomSetTo(0);
			XCheckboxView checkboxHeader = CheckboxHeader(text, propertyName);
			panel.Add(checkboxHeader);
			return panel;
		}

		XCheckboxView CheckboxHeader(string text, string propertyName = null)
		{
			// With a property name the checkbox is two-way bound to that BlindsModel property;
			// with none it becomes a fixed, disabled, unchecked label used for unsupported
			// features.
			XCheckboxView result = new XCheckboxView(text, text);
			result.WidthFillParent = true;
			if (propertyName != null)
				result.BindToSource("Checked", BlindsModel, propertyName);
			else
			{
				result.Checked = false;
				result.Enabled = false;
				result.BoldFont = false;
			}
			return result;
		}

		XCheckboxView SpeechPartCheckbox(string text, string propertyName)
		{
			XCheckboxView result = new XCheckboxView (text, text);
			// Left margin 12 indents each speech part under the Speech header; the edit boxes
			// below are indented to 18.
			result.Margins = new XThickness (12, 3, 0, 0);
			result.BindToSource ("Checked", BlindsModel, propertyName);
			return result;
		}

		XTextView SpeechPartLabel(string text)
		{
			XTextView result = Theme2.Text(text);
			result.Margins = new XThickness(15, 3, 0, 0);
			return result;
		}

		XTextEditView EditBox(string propertyName)
		{
			var result = new XTextEditView();
			result.WidthFillParent = true;
			result.SingleLine = true;
			// Single-line, full-width text box bound to a text property on BlindsModel, with an
			// 18-unit left and 12-unit bottom margin separating it from the next part.
			result.Margins = new XThickness (18, 0, 0, 12);
			result.BackColor = Color.White;
			result.PaddingAll = 3;
			result.BordersAll = 1;
			result.BindToSource ("Text", BlindsModel, propertyName);
			return result;
		}

		XCustomButton NewTestButton(Action clickAction)
		{
			// The button has no text and shows only the start icon, so all test and preview
			// buttons look the same.
			XCustomButton button = new XCustomButton("");
			button.FontSize = button.FontSize * 0.8f;
			button.FillParent = false;
			button.Margins = new XThickness (0, 3, 0, 0);
			button.Padding = new XThickness (12, 3, 12, 4);
			button.ImageDrawMethod = XIconDrawMethods.DrawIconStart;
			button.ImageAlignment = XContentAlignment.MiddleLeft;
			// The icon side is two thirds of the font's pixel size using integer division; a
			// 24-pixel font gives 16 by 16, a 20-pixel font gives 13 by 13.
			int btnPreviewFreedDrawHeight = button.FontSizePixels * 2 / 3;
			button.ImageSize = new System.Drawing.Size (btnPreviewFreedDrawHeight, btnPreviewFreedDrawHeight);
			// The action is invoked directly on each click, without any guard around it.
			button.Click += (s, e) => clickAction();
			return button;
		}

		XTextView Label(string text)
		{
			XTextView label = new XTextView(text);
			label.TextAlign = XContentAlignment.MiddleLeft;
			// The 24-unit left margin lines the labels up with the other indented controls in the
			// sound and early-warning rows.
			label.Margins = label.Margins.WithLeftSetTo(24);
			return label;
		}

		//
		// Add Notification Settings panel
		//
		void AddNotificationsSection()
		{
			XTableLayoutView panelTable;

			var expandablePanelView = NewExpandablePanelView("Blinds Notification", out panelTable, AppSubscriptionLevel.NoAds);
			expandablePanelView.BindToSource("Expanded", BlindsModel, "NotificationsSectionExpanded");

			string typeText, descText;
			// Android, and debug builds on any platform, show the lock-screen wording with a
			// description; other platforms show the taskbar wording and no description.
			if (XPlatform.IsAndroid || XLog.IsDebug)
			{
				typeText = "Show Blinds Notification on Lock Screen";
				descText = "Ensures alarms remain active when the screen is off and allows you to quickly check the current blinds and remaining time without unlocking your device.";
			}
			else
			{
				typeText = "Show Blinds Notification icon on the Taskbar";
				descText = null;
			}

			XCheckboxView checkNotification = Theme2.CheckboxHeading(typeText, BlindsModel, "NotificationsEnabled");
			panelTable.Add(checkNotification);

			if (descText != null)
			{
				XTextView textDescription = Theme2.Text(descText);
				textDescription.Margins = new XThickness(36, 0, 18, 0);
				panelTable.Add(textDescription);
			}

			panelTable.Add(Theme2.EndOfPageBorder(12));
			// The whole notifications panel is enabled or disabled by the separate notifications
			// feature flag on the view model.
			panelTable.BindToSource("Enabled", ControlsViewModel, "UserHasFeatureNotifications");

			Bind(BlindsModel, "NotificationsEnabled", () =>
			{
				// The summary shows "Enabled" when notifications are on and an empty string,
				// rather than "Off", when they are not.
				expandablePanelView.SummaryText = BlindsModel.NotificationsEnabled ? "Enabled" : "";
			},
 			true);

			_pageLayout.Add(expandablePanelView);
		}

		XLinearLayoutView _pageLayout;
		XExpandablePanelView _endOfLevelExpandableView;
		XExpandablePanelView _earlyWarningExpandableView;
		XView _btnTestEndOfLevel;
		XView _btnTestEarlyWarning;
		/// <summary>
		/// The allowed early-warning seconds in ascending order; the first and last entries become
		/// the picker's minimum and maximum.
		/// </summary>
		int[] _earlyWarningSecondsValues;
		/// <summary>
		/// Built on first use and kept for the page's lifetime; set back to null only by the
		/// storage-request callback so it is rebuilt.
		/// </summary>
		XDialogBox _soundsDialog;
		XRadioButtonGroup _soundsDialogGroup;
		/// <summary>
		/// True only while ShowSoundsListDialog is preselecting the current sound, so the change
		/// handler neither enables the alarm nor plays it.
		/// </summary>
		bool _soundsDialogLoading;
		/// <summary>
		/// Together with the next two fields, records which section's enabled property, sound-name
		/// property and test action the shared dialog is currently editing.
		/// </summary>
		string _soundsDialogPropertyAlarmEnabled;
		string _soundsDialogPropertyAlarmName;
		Action _soundsDialogOnTestAlarmSound;
		/// <summary>
		/// Set only while the model-to-view binding updates a vibrate radio group, so the change
		/// handler ignores that update.
		/// </summary>
		bool _loading;
	}
}

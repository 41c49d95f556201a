/*
 * Builds a scrolling settings page with four collapsible sections: end-of-level alarm,
 * early-warning alarm, call-the-clock and blinds notification. The constructor shows a loading
 * message and binds model properties to UpdateAlarmState and UpdateAlarmErrors. The sections
 * themselves are built later, on a background thread, the first time the page appears. Sound
 * settings are found by name: a prefix such as "EndOfLevel" becomes "EndOfLevelAlarmEnabled",
 * "EndOfLevelAlarmSoundName" and "EndOfLevelAlarmError". UpdateAlarmState rewrites each section's
 * summary and skips any panel field that is still null. Two fields are shared across calls: the
 * sound dialog is created once and reused, and _loading stops the vibrate radio handler while the
 * model pushes a value into it.
 */
using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Sidebar;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.Alarms;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages
{
	public class AlarmsPage : BaseNavPage
	{
		/// <summary>
		/// Root vertical layout that scrolls. It holds the loading message and then the sections,
		/// in the order they are added.
		/// </summary>
		XLinearLayoutView _pageLayout;
		/// <summary>
		/// The three panel fields stay null until their section builder runs, and UpdateAlarmState
		/// checks them for that.
		/// </summary>
		XExpandablePanelView _endOfLevelExpandableView;
		XExpandablePanelView _earlyWarningExpandableView;
		XExpandablePanelView _callTheClockExpandableView;
		/// <summary>
		/// The test buttons are assigned in the same builders as their panels, so UpdateAlarmState
		/// only touches them after the null check on the matching panel.
		/// </summary>
		XView _btnTestEndOfLevel;
		XView _btnTestEarlyWarning;
		CallTheClockModel _callTheClockModel;
		/// <summary>
		/// Created on the first tap of any sound selection button and reused after that, so its
		/// import-changed handler is subscribed only once.
		/// </summary>
		SelectSoundDialog _soundsDialog;
		/// <summary>
		/// Set to true only while a model change is being copied into a vibrate radio group. This
		/// keeps CheckedViewChanged from writing back to the model or vibrating.
		/// </summary>
		bool _loading;

		/// <summary>
		/// Kept in ascending order. The first and last entries become the spinner's minimum and
		/// maximum, 5 and 300 here, and the list supplies the steps between them.
		/// </summary>
		int[] _earlyWarningSecondsValues = new[] { 5, 10, 15, 20, 30, 45, 60, 90, 120, 180, 240, 300 };
		/// <summary>
		/// Same rule as the early-warning list: ascending, so the first and last entries, 10 and
		/// 300, become the spinner's bounds.
		/// </summary>
		int[] _callTheClockSecondsValues = new[] { 10, 15, 20, 30, 45, 60, 90, 120, 180, 240, 300 };

        public AlarmsPage(XPageViewType viewType, XPagesViewModel controlsViewModel) : base(viewType, controlsViewModel)
		{
			// The call-the-clock model is read once here. Every later binding and lookup uses this
			// same instance, not the sidebar property.
			_callTheClockModel = BlindsModel.SidebarModel.CallTheClockModel;			
			Title = "Alarms and Announcements";
			_pageLayout = new XLinearLayoutView("PageLayout") { WidthFillParent = true, VerticalScrolling = true };

			// The loading message fills the layout until OnFirstAppearanceBackgroundThread has
			// added the sections and removes it.
			AddLoadingMessage(_pageLayout);

			ContentView = _pageLayout;

			// Effective as at v4.04:
			// - Any change to a Alarm/Speaking setting 
			// - Alarm sound file assigned to a blinds-level so UI is more consistenct in blinds part (so alarms section will know about them when it starts)
			Bind(ControlsViewModel, "UserHasFeatureEarlyWarningAlarm", UpdateAlarmState);
			// These bindings can fire before any section exists. UpdateAlarmState allows for that
			// by skipping panels that are still null.
			Bind(BlindsModel, "EndOfLevelAlarmEnabled", UpdateAlarmState);
			Bind(BlindsModel, "EndOfLevelAlarmSoundName", UpdateAlarmState);
			Bind(BlindsModel, "AlarmVibrate", UpdateAlarmState);
			Bind(BlindsModel, "AlarmSpeechEnabled", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmEnabled", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmSeconds", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmSoundName", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmVibrate", UpdateAlarmState);
			Bind(BlindsModel, "EarlyWarningAlarmSpeechEnabled", UpdateAlarmState);
			Bind(_callTheClockModel, "TimeAllowedSeconds", UpdateAlarmState);
			Bind(_callTheClockModel, "TimesUpAlarmEnabled", UpdateAlarmState);
			Bind(_callTheClockModel, "TimesUpAlarmSoundName", UpdateAlarmState);

			// Any change to the sound name property: recheck for error (missing file etc)
			Bind(BlindsModel, "EndOfLevelAlarmSoundName", UpdateAlarmErrors);
			Bind(BlindsModel, "EarlyWarningAlarmSoundName", UpdateAlarmErrors);
			Bind(_callTheClockModel, "TimesUpAlarmSoundName", UpdateAlarmErrors);
		}

		/// <summary>
		/// Runs on a background thread. The order of the AddSection calls sets the order of the
		/// sections on the page.
		/// </summary>
		protected override void OnFirstAppearanceBackgroundThread()
		{			
			AddSection(_pageLayout, AddEndOfLevelAlarmSection);
			AddSection(_pageLayout, AddEarlyWarningAlarmSection);
			AddSection(_pageLayout, AddCallTheClockSection);
			AddSection(_pageLayout, AddNotificationsSection);

			// Removed only after all four sections are added, so a partly built page is never
			// shown without the message.
			RemoveLoadingMessage(_pageLayout);

			// Must be done after the values are initialised (blinds level, casting subscriber)
			XObject.PostToUIThread(UpdateAlarmState);

			XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Notification, false);			

			// Called directly on this thread, not posted, so the error properties are filled in
			// before the page is first used.
			UpdateAlarmErrors();
		}

		/// Updates the summary text of each alarm section to indicate which of its alarm outputs are enabled.
		///     For the end-of-level and early-warning alarms it lists the enabled sound, vibrate and speech options.
		///     For the early-warning alarm the status also depends on:
		///         whether current subscription gives us access
		///         whether the early-warning alarm is on
		///     For the call-the-clock alarm it shows the time allowed and the selected sound.
		void UpdateAlarmState()
		{
			// The end-of-level panel, its test button and its summary are built together, so a
			// non-null panel means the button exists too.
			if (_endOfLevelExpandableView != null)
			{
				// The test button is enabled when any output is switched on, whether or not the
				// device supports vibrate or speech. The summary below lists only outputs the
				// device supports.
				_btnTestEndOfLevel.Enabled = (BlindsModel.EndOfLevelAlarmEnabled || BlindsModel.AlarmVibrate || BlindsModel.AlarmSpeechEnabled);

				var summaryText = "";
				// The summary is built from pieces that each end in a comma and space. With sound
				// and vibrate on and speech off it becomes "<short name>, Vibrate, ", and TrimEnd
				// turns that into "<short name>, Vibrate".
				if (BlindsModel.EndOfLevelAlarmEnabled)
					summaryText += XResources.FormatSoundNameForDisplayShort(BlindsModel.EndOfLevelAlarmSoundName) + ", ";
				if (BlindsModel.AlarmVibrate && XPlatform.Native.SupportsVibrate)
					summaryText += "Vibrate, ";
				if (BlindsModel.AlarmSpeechEnabled && XPlatform.Native.SupportsTextToSpeech)
					summaryText += "Speech, ";

				if (string.IsNullOrEmpty(summaryText))
					_endOfLevelExpandableView.SummaryText = "Off";
				else _endOfLevelExpandableView.SummaryText = summaryText.TrimEnd(',', ' ');
			}

			if (_earlyWarningExpandableView != null)
			{
				// Current subscription level and the early warning alarm enabled toggle fully determine the status
				if (!ControlsViewModel.UserHasFeatureEarlyWarningAlarm || !BlindsModel.HasEarlyWarningAlarm)
				{ 
					_btnTestEarlyWarning.Enabled = false;
					_earlyWarningExpandableView.SummaryText = "Off";
				}
				else
				{
					_btnTestEarlyWarning.Enabled = BlindsModel.HasEarlyWarningAlarm;

					var summaryText = "";
					if (BlindsModel.EarlyWarningAlarmEnabled)
						summaryText += XResources.FormatSoundNameForDisplayShort(BlindsModel.EarlyWarningAlarmSoundName) + ", ";
					if (BlindsModel.EarlyWarningAlarmVibrate && XPlatform.Native.SupportsVibrate)
						summaryText += "Vibrate, ";
					if (BlindsModel.EarlyWarningAlarmSpeechEnabled && XPlatform.Native.SupportsTextToSpeech)
						summaryText += "Speech, ";

					// The seconds value is shown only when at least one output is on. For example,
					// 30 seconds with only sound on reads "30 Secs, <short name>"; with nothing on
					// it reads just "Off".
					if (string.IsNullOrEmpty(summaryText))
						_earlyWarningExpandableView.SummaryText = "Off";
					else _earlyWarningExpandableView.SummaryText = $"{BlindsModel.EarlyWarningAlarmSeconds} Secs, " + summaryText.TrimEnd(',', ' ');
				}
			}

			if (_callTheClockExpandableView != null)
			{
				// The time allowed is always shown. With 30 seconds and the times-up sound off the
				// summary is "30 Secs"; with the sound on it becomes "30 Secs, <short name>".
				var summaryText = $"{_callTheClockModel.TimeAllowedSeconds} Secs";
				if (_callTheClockModel.TimesUpAlarmEnabled)
					summaryText += ", " + XResources.FormatSoundNameForDisplayShort(_callTheClockModel.TimesUpAlarmSoundName);
				_callTheClockExpandableView.SummaryText = summaryText;
			}
		}

		/// <summary>
		/// Rechecks the error text for each of the three sound settings. It runs when a sound name
		/// changes, when imported sounds change, and once when the sections are built.
		/// </summary>
		void UpdateAlarmErrors()
		{
			UpdateAlarmError(BlindsModel, "EndOfLevelAlarmSoundName");
			UpdateAlarmError(BlindsModel, "EarlyWarningAlarmSoundName");
			UpdateAlarmError(_callTheClockModel, "TimesUpAlarmSoundName");
		}

		/// <summary>
		/// UpdateAlarmError sets these three properties by name, so each name must equal its
		/// sound-name property with "SoundName" replaced by "Error". The error labels and help
		/// buttons bind to them the same way.
		/// </summary>
		public string EndOfLevelAlarmError
		{
			get { return GetString(string.Empty); }
			private set { Set(value); }
		}

		public string EarlyWarningAlarmError
		{
			get { return GetString(string.Empty); }
			private set { Set(value); }
		}

		public string TimesUpAlarmError
		{
			get { return GetString(string.Empty); }
			private set { Set(value); }
		}

		/// <summary>
		/// Replaces every "SoundName" in the name, so "TimesUpAlarmSoundName" becomes
		/// "TimesUpAlarmError".
		/// </summary>
		public string GetAlarmErrorPropertyName(string propertyAlarmSoundName) => propertyAlarmSoundName.Replace("SoundName", "Error");

		/// Sets the error property that matches the given sound name property of the options model (typically the blinds model or the call-the-clock model).
		/// If no sound is selected the error is a standard 'sound not set' message;
		/// if the sound cannot be found among the available alarm sounds the error is a standard 'cannot access sound' message.
		/// Otherwise the error is cleared.
		void UpdateAlarmError(XObject optionsModel, string propertyAlarmSoundName)
		{
			var propertyAlarmError = GetAlarmErrorPropertyName(propertyAlarmSoundName);
			// The value is read by property name, so this works for both the blinds model and the
			// call-the-clock model.
			var soundName = optionsModel.StringProperty(propertyAlarmSoundName);
			// Empty or whitespace names are caught first, so AlarmSoundExists is only asked about
			// real names.
			if (string.IsNullOrWhiteSpace(soundName))
				SetProperty(propertyAlarmError, "Sound not set.");
			else if (!BlindsModel.AlarmOps.AlarmSoundExists(soundName))
				SetProperty(propertyAlarmError, "Cannot access sound.\nSelect or import a new sound.");
			else
				SetProperty(propertyAlarmError, "");
		}

        void AddEndOfLevelAlarmSection()
		{
			// NewExpandablePanelView returns the section's inner table through contentTable.
			// Everything below is added to that table.
			_endOfLevelExpandableView = NewExpandablePanelView("End-of-Level Alarm", out var contentTable);

			// The expanded state is bound to a blinds-model property, so whether the section is
			// open depends on that property.
			_endOfLevelExpandableView.BindToSource(nameof(XExpandablePanelView.Expanded), BlindsModel, "EndOfLevelAlarmSectionExpanded");
			
			// The top test button plays the full end-of-level announcement. The test button in the
			// sound panel below plays only the sound.
			_btnTestEndOfLevel = NewThinButton("End-of-Level Alarm", BlindsModel.SoundLevelChangeAlarmAndSpeech, XIconDrawMethods.DrawIconStart);
			contentTable.Add(_btnTestEndOfLevel);
			contentTable.SetCellAlignment(_btnTestEndOfLevel, XContentAlignment.MiddleCenter);

			contentTable.Add(Theme2.Divider());

			// The prefix comes out as "EndOfLevel". The max-length property is passed explicitly
			// as "MaxAlarmLength"; without it the default would be "EndOfLevelMaxAlarmLength".
			AddSoundSettingsCommon(contentTable, BlindsModel, defaultAlarmName: "Tannoy", soundNameProperty: "EndOfLevelAlarmEnabled".Replace("AlarmEnabled", ""),
				onTestAlarmSound: BlindsModel.SoundEndOfLevelAlarmSoundOnly, maxAlarmLengthProperty: "MaxAlarmLength");
			AddVibrateSettings(contentTable,
				"AlarmVibrate", "AlarmVibrateNum", BlindsModel.EndOfLevelAlarmDoVibrate, null);

			AddEndOfLevelSpeechSettings(contentTable);

			// Called here so the summary and test button are right as soon as the section is
			// added. Panels built after this one are still null at this point and are skipped.
			UpdateAlarmState();

			_pageLayout.Add(_endOfLevelExpandableView);
		}

		void AddEarlyWarningAlarmSection()
		{
			// Same structure as the end-of-level section, plus a warning-time spinner. Each
			// control is also gated on the early-warning feature flag.
			_earlyWarningExpandableView = NewExpandablePanelView("Early Warning Alarm", out var contentTable, AppSubscriptionLevel.NoAds);

			_earlyWarningExpandableView.BindToSource(nameof(XExpandablePanelView.Expanded), BlindsModel, "EarlyWarningAlarmSectionExpanded");

			_btnTestEarlyWarning = NewThinButton("Early Warning Alarm", BlindsModel.SoundEarlyWarningAlarm, XIconDrawMethods.DrawIconStart);
			contentTable.Add(_btnTestEarlyWarning);
			contentTable.SetCellAlignment(_btnTestEarlyWarning, XContentAlignment.MiddleCenter);

			contentTable.Add(Theme2.Divider());

			AddEarlyWarningTimeSetting(contentTable);
			AddSoundSettingsCommon(contentTable, BlindsModel, defaultAlarmName: "Tannoy",
				soundNameProperty: "EarlyWarningAlarmEnabled".Replace("AlarmEnabled", ""),
				onTestAlarmSound: BlindsModel.SoundEarlyWarningAlarmSoundOnly, 
				enabledIfControlsModelPropertyIsTrue: "UserHasFeatureEarlyWarningAlarm");
			AddVibrateSettings(contentTable,
				"EarlyWarningAlarmVibrate", "EarlyWarningAlarmVibrateNum", BlindsModel.EarlyWarningAlarmDoVibrate, 
				"UserHasFeatureEarlyWarningAlarm");
			AddEarlyWarningSpeechSettings(contentTable);

			// Disables the whole content table when the user lacks the feature. The individual
			// controls carry the same binding as well.
			contentTable.BindToSource(nameof(XView.Enabled), ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");

			UpdateAlarmState();

			_pageLayout.Add(_earlyWarningExpandableView);
		}

		void AddEarlyWarningTimeSetting(XLayoutView view)
		{
			var valueComboBoxTime = new XNumericUpDownInt();
			valueComboBoxTime.Margins = valueComboBoxTime.Margins.WithLeftSetTo(24);
			// The spinner's value area is sized to the width of four digits in the page font,
			// which is wide enough for the largest entry, 300.
			valueComboBoxTime.ValueMinimumContentWidth = XPlatform.MeasureText(Font, "1234").Width;
			valueComboBoxTime.MinValue = _earlyWarningSecondsValues[0];
			valueComboBoxTime.MaxValue = _earlyWarningSecondsValues[_earlyWarningSecondsValues.Length - 1];
			// Set to 30 before the model binding is attached. 30 is also an entry in ValueList.
			valueComboBoxTime.Value = 30;
			valueComboBoxTime.ValueList = _earlyWarningSecondsValues;
			valueComboBoxTime.BindToSource(nameof(XNumericUpDownInt.Value), BlindsModel, "EarlyWarningAlarmSeconds");
			valueComboBoxTime.BindToSource(nameof(XView.Enabled), ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");

			var earlyWarningTimeTable = NewPanelTable();
			earlyWarningTimeTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
			earlyWarningTimeTable.SetCellView(0, 0, Label("Seconds before\nend-of-level:"));
			earlyWarningTimeTable.SetCellView(0, 1, valueComboBoxTime);
			earlyWarningTimeTable.SetColumnWidths(-1,-2);

			view.Add(earlyWarningTimeTable);
		}

		/// <summary>
		/// Builds the sound panel for one alarm from the property-name prefix in soundNameProperty.
		/// A checkbox header is bound to &lt;prefix&gt;AlarmEnabled. The inner table holds the
		/// selected-sound button, a test button, an error row, a max-length spinner and a
		/// play-locally checkbox.
		/// </summary>
		void AddSoundSettingsCommon(XLayoutView view, XObject optionSettingsModel, string soundNameProperty, string defaultAlarmName, Action onTestAlarmSound, string enabledIfControlsModelPropertyIsTrue = null, 
			string maxAlarmLengthProperty = null)
		{
			// The default max-length name is the prefix plus "MaxAlarmLength", for example
			// "TimesUpMaxAlarmLength" for call-the-clock.
			if (maxAlarmLengthProperty == null)
				maxAlarmLengthProperty = soundNameProperty + "MaxAlarmLength";
			var soundPlayLocallyProperty = soundNameProperty + "AlarmSoundPlayLocally";

			var table = NewPanelTableWithCheckboxHeader("Sound", optionSettingsModel, propertyEnabled: $"{soundNameProperty}AlarmEnabled");

			var btnSelectSound = new XCustomButton();
			btnSelectSound.Margins = btnSelectSound.Margins.WithLeftSetTo(12);
			// The lambda captures the model and the derived property names. Each section's button
			// therefore opens the shared dialog on its own alarm's properties.
			btnSelectSound.Click += (s, o) => ShowSoundsListDialog(optionSettingsModel, $"{soundNameProperty}AlarmEnabled", $"{soundNameProperty}AlarmSoundName", defaultAlarmName, onTestAlarmSound);
			if (enabledIfControlsModelPropertyIsTrue != null)
				btnSelectSound.BindEnabledTo(ControlsViewModel, enabledIfControlsModelPropertyIsTrue);

			// Leads to the same property name that UpdateAlarmError writes, for example
			// "EarlyWarningAlarmError". This is how the error label finds its text.
			var propertyAlarmError = GetAlarmErrorPropertyName($"{soundNameProperty}AlarmSoundName");

			var errorLabel = Theme2.ErrorLabel(this, propertyAlarmError);
			errorLabel.TextAlign = XContentAlignment.TopCenter;

			var btnHelpSoundError = Theme2.MiniHelpButton(ShowSoundAccessErrorHelp);
			// The help button is visible only while the error text is non-empty. A null value is
			// treated as empty.
			btnHelpSoundError.BindVisibleTo(this, propertyAlarmError, t => !string.IsNullOrEmpty(t?.ToString()));

			var numAlarmLength = Theme2.NumericUpDownInt(1, 20, 1, optionSettingsModel, maxAlarmLengthProperty);
			numAlarmLength.WidthFillParent = false;
			numAlarmLength.ValueTextAlign = XContentAlignment.MiddleCenter;
			if (enabledIfControlsModelPropertyIsTrue != null)
				numAlarmLength.BindEnabledTo(ControlsViewModel, enabledIfControlsModelPropertyIsTrue);

			var btnTestAlarmSound = NewTestButton(onTestAlarmSound);
			if (enabledIfControlsModelPropertyIsTrue != null)
				btnTestAlarmSound.BindEnabledTo(ControlsViewModel, enabledIfControlsModelPropertyIsTrue);

			var chkPlaySoundLocally = Theme2.Checkbox("Play sound locally when casting", optionSettingsModel, soundPlayLocallyProperty);
			chkPlaySoundLocally.Padding = new XThickness(5, 5, 0, 5);
			var labelHelpPlaySoundLocally = Theme2.MiniHelpButton(ShowPlaySoundLocallyHelp);
			if (XPlatform.IsAndroid)
				labelHelpPlaySoundLocally.Padding = new XThickness(0, 5, 0, 0); // This just lines it up better Android
			else labelHelpPlaySoundLocally.Padding = new XThickness(0, 10, 0, 10);

			var table2 = new XTableLayoutView();			
			table2.SetCellView(0, 0, Label("Selected sound:"));
			table2.SetCellView(0, 1, btnSelectSound);
			table2.SetCellView(0, 2, btnTestAlarmSound);
			table2.SetCellView(1, 1, errorLabel);
			table2.SetCellView(1, 2, btnHelpSoundError, XContentAlignment.MiddleLeft);
			table2.SetCellView(2, 0, Label("Maximum length:\n(seconds)"));
			table2.SetCellView(2, 1, numAlarmLength);
			table2.SetCellView(3, 0, chkPlaySoundLocally);
			table2.SetCellView(3, 2, labelHelpPlaySoundLocally, XContentAlignment.MiddleLeft);
			table2.SetColSpan(numAlarmLength, 2);
			table2.SetCellAlignment(numAlarmLength, XContentAlignment.MiddleLeft);
			table2.SetColSpan(chkPlaySoundLocally, 2);
			table2.SetCellAlignment(btnTestAlarmSound, XContentAlignment.MiddleRight);
			table2.SetCellAlignment(numAlarmLength, XContentAlignment.MiddleLeft);

			table2.WidthFillParent = true;
			table2.SetColumnWidths(-1f, -2f, -1f);

			// If its disabled above we don't want 'end of level', 'early warning' etc..... but do want the section visible as we ned to be able to click through into it to reenable it.
			table2.BindVisibleTo(optionSettingsModel, $"{soundNameProperty}AlarmEnabled");

			// Refelct the errors when we navigate to the page (not just when we change the sound)
			btnSelectSound.BindAndRunNow(optionSettingsModel, $"{soundNameProperty}AlarmSoundName", () =>
			{
				var soundName = optionSettingsModel.StringProperty($"{soundNameProperty}AlarmSoundName");
				btnSelectSound.Text = XResources.FormatSoundNameForDisplay(soundName);

				// A name containing a dot that XResources recognises as an imported file is drawn
				// at 90% of the default font size. Other names use the full size.
				var isImported = soundName.Contains('.') && XResources.IsImportedSoundFile(soundName);
				btnSelectSound.FontSize = XFont.DefaultFont.Size * (isImported ? .9f : 1f);
			});

			table.Add(table2);

			view.Add(table);
		}

		void ShowSoundAccessErrorHelp()
		{
			XMessageBox.ShowMessage(
				"When the app cannot access a sound that's located on internal/external storage:\r\n" +
				"\r\n" +
				"1) Tap the sound selection button\r\n" +
				"2) Tap \"Import Sound\"\r\n" +
				"3) Browse to and select the required sound file\r\n" +
				"\r\n" +
				"Sound files are often located in one of the \"Alarms\" or \"Ringtones\" folders on internal storage or sd-card.\r\n",

				"Sound Access Error");
		}
		
		void ShowPlaySoundLocallyHelp()
		{
			XMessageBox.ShowMessage(

				"When casting to an external device, such as a TV, use this option to play the alarm sound locally on your phone/tablet instead of through the TV.\r\n" +
				"\r\n" +
				"When the option is off:\r\n" +
				"- The sound's volume is controlled by Android's Media Volume setting.\r\n" +
				"- When casting to an external device that supports sound, the alarm will be heard through that external device.\r\n" +
				"\r\n" +
				"When the option is on:\r\n" +
				"- The sound's volume is controlled by Android's Ringtone or Notification Volume setting (depending on device).\r\n" +
				"- When casting to an external device, the alarm will be heard through your local device (phone/tablet) instead of the external device.\r\n" +
				"\r\n" +
				"This option does not affect Speech, which will always play through the external device when casting.\r\n",

				"Play Sound Locally");
		}

		// O/P: the dialog shown
		/// Show the SelectSoundDialog; the first time this method is called the dialog is constructed, so this may take a moment.
		/// Changes to the imported sounds recheck the alarm sound errors.
		XDialogBox ShowSoundsListDialog(XObject optionsObjectInBlinds, string propertyAlarmEnabled, string propertyAlarmSoundName, string defaultAlarmName, Action onTestAlarmSound)
		{
			// The dialog is built only once. The handler is added in the same branch, so reopening
			// the dialog never adds it twice.
			if (_soundsDialog == null)
			{
				_soundsDialog = new SelectSoundDialog(BlindsModel);
				_soundsDialog.OnImportedSoundsChanged += UpdateAlarmErrors;
			}

			// The dialog gets the property names of the alarm being edited, so one dialog serves
			// all three sound panels.
			return _soundsDialog.ShowSoundsListDialog(optionsObjectInBlinds, propertyAlarmEnabled, propertyAlarmSoundName, defaultAlarmName, onTestAlarmSound);
		}
		
		/// <summary>
		/// On devices that support vibrate, builds a checkbox header, a row of Short, Long and
		/// Repeated radio buttons, and a test button. On other devices it adds only a disabled,
		/// unchecked header saying vibrate is not available.
		/// </summary>
		void AddVibrateSettings(XLayoutView view, string propertyAlarmVibrateEnabled, string propertyAlarmVibrateNum, 
			Action doVibrate, 
			string enabledIfControlsModelPropertyIsTrue = null)
		{
			XTableLayoutView table;
			if (XPlatform.Native.SupportsVibrate)
			{
				// The vibrate settings always live on BlindsModel. Only the property names differ
				// between the end-of-level and early-warning sections.
				table = NewPanelTableWithCheckboxHeader("Vibrate", BlindsModel, propertyAlarmVibrateEnabled);

				var radioPanel = new XLinearLayoutView() { WidthFillParent = true, Orientation = XOrientation.Horizontal, WrapContents = true };
				radioPanel.Padding = radioPanel.Padding.WithLeftSetTo(24);
				radioPanel.Add(new XRadioButtonView("Short"));
				radioPanel.Add(new XRadioButtonView("Long"));
				radioPanel.Add(new XRadioButtonView("Repeated"));

				// The group's CheckedIndex is cast to and from AlarmVibrateType. The buttons must
				// therefore stay in the same order as the enum's integer values.
				var alarmVibrateGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(XBlindsModel.AlarmVibrateType)));
				alarmVibrateGroup.AddRadioButtonsFrom(radioPanel);
				// Short is passed to GetProperty as the fallback value. The result is cast to the
				// radio index.
				alarmVibrateGroup.CheckedIndex = (int)BlindsModel.GetProperty(propertyAlarmVibrateNum, XBlindsModel.AlarmVibrateType.Short);

				alarmVibrateGroup.CheckedViewChanged += (s, g) =>
				{
					if (_loading)
						return;
					try
					{
						BlindsModel.SetProperty(propertyAlarmVibrateNum, (XBlindsModel.AlarmVibrateType)alarmVibrateGroup.CheckedIndex);
					}
					catch // Guards against a crash when 'long' is selected but quickly released before becoming active
					{
					}
					if (!BlindsModel.RestoringState) // Note: We need to ignore this event when loading radiogroup from model
					{
						// Choosing a pattern also turns vibrate on and plays the pattern as a
						// preview. Both are skipped while the model is restoring its state.
						BlindsModel.SetProperty(propertyAlarmVibrateEnabled, true);
						doVibrate();
					}
				};
				// Copies model changes into the radio group. _loading is held true during the
				// assignment so the change handler returns early and does not write back or
				// vibrate.
				Bind(BlindsModel, propertyAlarmVibrateNum, () =>
				{
					_loading = true;
					alarmVibrateGroup.CheckedIndex = (int)BlindsModel.GetProperty(propertyAlarmVibrateNum, XBlindsModel.AlarmVibrateType.Short);  // updates radiogroup when loading pages
					_loading = false;
				});

				var btnTestVibrate = NewTestButton(doVibrate);
				if (enabledIfControlsModelPropertyIsTrue != null)
					btnTestVibrate.BindToSource(nameof(XView.Enabled), ControlsViewModel, enabledIfControlsModelPropertyIsTrue);			

				var t2 = new XTableLayoutView { WidthFillParent = true };
				t2.DefaultCellAlignment = XContentAlignment.MiddleLeft;
				t2.SetCellView(0, 0, radioPanel);
				t2.SetCellView(0, 1, btnTestVibrate);
				t2.SetColumnWidths(-2, -1);
				
				// The pattern and test row is shown only while this alarm's vibrate toggle is on.
				Bind(BlindsModel, propertyAlarmVibrateEnabled, t2, nameof(XView.Visible), null);

				table.Add(t2);
			}
			else table = NewPanelTableWithCheckboxHeader("Vibrate - not available on this device", null);

			view.Add(table);
		}

		/// <summary>
		/// Each speech part adds two rows: a checkbox with its test button, then an edit box
		/// spanning both columns. The edit box and test button are enabled by that part's own
		/// toggle. The blinds part uses a nested table with two intro edit boxes instead of one
		/// edit box.
		/// </summary>
		void AddEndOfLevelSpeechSettings(XLayoutView view)
		{
			XTableLayoutView tableSpeech;
			if (XPlatform.Native.SupportsTextToSpeech)
			{
				tableSpeech = NewPanelTableWithCheckboxHeader("Speech", BlindsModel, "AlarmSpeechEnabled", drawBottomBorder: false);

				var t2 = new XTableLayoutView { WidthFillParent = true };
				t2.SetColumnWidths(-2, -1);
				t2.DefaultCellAlignment = XContentAlignment.MiddleLeft;

				// rowNo moves forward after every row, so parts can be reordered by moving their
				// whole blocks.
				int rowNo = 0;

				// Start of Tournament
				var chkSpeechAtStartOfTournament = SpeechPartCheckbox("Start of tournament:", BlindsModel, "AlarmSpeechStartTournamentEnabled");
				var btnTestStartOfTournament = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakStartTournament());
				var editStartOfTournament = EditBox(BlindsModel, "AlarmSpeechStartTournament");
				editStartOfTournament.BindToSource(nameof(XView.Enabled), BlindsModel, "AlarmSpeechStartTournamentEnabled");
				btnTestStartOfTournament.BindToSource(nameof(XView.Enabled), BlindsModel, "AlarmSpeechStartTournamentEnabled");
				t2.SetCellView(rowNo, 0, chkSpeechAtStartOfTournament);
				t2.SetCellView(rowNo, 1, btnTestStartOfTournament);
				rowNo++;
				t2.SetCellView(rowNo, 0, editStartOfTournament);
				// Spanning both columns lets the edit box also use the width under the test
				// button.
				t2.SetColSpan(rowNo, 0, 2);
				rowNo++;

				// End of Level
				var chkSpeechAtNewLevel = SpeechPartCheckbox("New level:", BlindsModel, "AlarmSpeechNewLevelEnabled");
				var btnTestNewLevel = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakBlindsAreUp());
				var editSpeechNewLevel = EditBox(BlindsModel, "AlarmSpeechNewLevel");
				editSpeechNewLevel.BindToSource(nameof(XView.Enabled), BlindsModel, "AlarmSpeechNewLevelEnabled");
				btnTestNewLevel.BindToSource(nameof(XView.Enabled), BlindsModel, "AlarmSpeechNewLevelEnabled");
				t2.SetCellView(rowNo, 0, chkSpeechAtNewLevel);
				t2.SetCellView(rowNo, 1, btnTestNewLevel);
				rowNo++;
				t2.SetCellView(rowNo, 0, editSpeechNewLevel);
				t2.SetColSpan(rowNo, 0, 2);
				rowNo++;

				// Break Details
				var chkSpeechBreakDetails = SpeechPartCheckbox("Blinds and Ante:", BlindsModel, "AlarmSpeechBlindAmountsEnabled");
				var btnTestSpeechBreakDetails = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakBlindAmounts());
				btnTestSpeechBreakDetails.BindToSource(nameof(XView.Enabled), BlindsModel, "AlarmSpeechBlindAmountsEnabled");
				t2.SetCellView(rowNo, 0, chkSpeechBreakDetails);
				t2.SetCellView(rowNo, 1, btnTestSpeechBreakDetails);
				rowNo++;
				var editSpeechBreakAmountsIntroPre = EditBox(BlindsModel, "AlarmSpeechBlindAmountsIntro");
				editSpeechBreakAmountsIntroPre.Margins = editSpeechBreakAmountsIntroPre.Margins.WithBottomSetTo(3);
				editSpeechBreakAmountsIntroPre.BindToSource(nameof(XView.Enabled), BlindsModel, "AlarmSpeechBlindAmountsEnabled");
				var editSpeechBreakAmountsIntroPost = EditBox(BlindsModel, "AlarmSpeechAnteAmountIntro");
				editSpeechBreakAmountsIntroPost.BindToSource(nameof(XView.Enabled), BlindsModel, "AlarmSpeechBlindAmountsEnabled");
				var introsTable = new XTableLayoutView { WidthFillParent = true };
				introsTable.Margins = introsTable.Margins.WithLeftSetTo(18);
				introsTable.SetColumnWidths(-1, -2);
				introsTable.SetCellView(0, 0, new XTextView("Blinds intro:"));
				introsTable.SetCellView(0, 1, editSpeechBreakAmountsIntroPre);
				introsTable.SetCellView(1, 0, new XTextView("Ante intro:"));
				introsTable.SetCellView(1, 1, editSpeechBreakAmountsIntroPost);
				t2.SetCellView(rowNo, 0, introsTable);
				t2.SetColSpan(rowNo, 0, 2);
				rowNo++;

				// Start Of Break
				var chkSpeechStartOfBreak = SpeechPartCheckbox("Break announcement:", BlindsModel, "AlarmSpeechBreakAnnouncementEnabled");
				var btnTestStartOfBreak = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakBreakAnnouncement());
				var editSpeechBreakAnnouncement = EditBox(BlindsModel, "AlarmSpeechBreakAnnouncement");
				editSpeechBreakAnnouncement.BindToSource(nameof(XView.Enabled), BlindsModel, "AlarmSpeechBreakAnnouncementEnabled");
				btnTestStartOfBreak.BindToSource(nameof(XView.Enabled), BlindsModel, "AlarmSpeechBreakAnnouncementEnabled");
				t2.SetCellView(rowNo, 0, chkSpeechStartOfBreak);
				t2.SetCellView(rowNo, 1, btnTestStartOfBreak);
				rowNo++;
				t2.SetCellView(rowNo, 0, editSpeechBreakAnnouncement);
				t2.SetColSpan(rowNo, 0, 2);
				rowNo++;
				
				tableSpeech.Add(t2);

				// All the speech parts are hidden while the master speech toggle is off.
				Bind(BlindsModel, "AlarmSpeechEnabled", t2, nameof(XView.Visible), null);
			}
			else tableSpeech = NewPanelTableWithCheckboxHeader("Speech - not available on this device", BlindsModel, null, drawBottomBorder: false);

			view.Add(tableSpeech);
		}

		/// <summary>
		/// Same layout as the end-of-level speech settings, but each part has a plain label instead
		/// of a checkbox. Its edit box and test button are enabled by the early-warning feature
		/// flag rather than a per-part toggle.
		/// </summary>
		void AddEarlyWarningSpeechSettings(XLayoutView view)
		{
			XTableLayoutView tableSpeech;
			if (XPlatform.Native.SupportsTextToSpeech)
			{
				tableSpeech = NewPanelTableWithCheckboxHeader("Speech", BlindsModel, "EarlyWarningAlarmSpeechEnabled", drawBottomBorder: false);

				var t2 = new XTableLayoutView { WidthFillParent = true };
				t2.SetColumnWidths(-2, -1);
				t2.DefaultCellAlignment = XContentAlignment.MiddleLeft;

				int rowNo = 0;

				// Early Warning Level
				var textEarlyWarnBreak = SpeechPartLabel("Early Warning for end of Level:");
				var btnTestEarlyWarningLevel = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakEarlyWarningLevelAlarm());
				var editSpeechEarlyWarningLevel = EditBox(BlindsModel, "EarlyWarningAlarmLevelSpeech");
				editSpeechEarlyWarningLevel.BindToSource(nameof(XView.Enabled), ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");
				btnTestEarlyWarningLevel.BindToSource(nameof(XView.Enabled), ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");
				t2.SetCellView(rowNo, 0, textEarlyWarnBreak);
				t2.SetCellView(rowNo, 1, btnTestEarlyWarningLevel);
				rowNo++;
				t2.SetCellView(rowNo, 0, editSpeechEarlyWarningLevel);
				t2.SetColSpan(rowNo, 0, 2);
				rowNo++;

				// Early Warning Break
				var textEarlyWarnBreak2 = SpeechPartLabel("Early Warning for end of Break:");
				var btnTestEarlyWarningBreak = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakEarlyWarningBreakAlarm());
				var editSpeechEarlyWarningBreak = EditBox(BlindsModel, "EarlyWarningAlarmBreakSpeech");
				editSpeechEarlyWarningBreak.BindToSource(nameof(XView.Enabled), ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");
				btnTestEarlyWarningBreak.BindToSource(nameof(XView.Enabled), ControlsViewModel, "UserHasFeatureEarlyWarningAlarm");
				t2.SetCellView(rowNo, 0, textEarlyWarnBreak2);
				t2.SetCellView(rowNo, 1, btnTestEarlyWarningBreak);
				rowNo++;
				t2.SetCellView(rowNo, 0, editSpeechEarlyWarningBreak);
				t2.SetColSpan(rowNo, 0, 2);
				rowNo++;

				tableSpeech.Add(t2);

				Bind(BlindsModel, "EarlyWarningAlarmSpeechEnabled", t2, nameof(XView.Visible), null);
			}
			else tableSpeech = NewPanelTableWithCheckboxHeader("Speech - not available on this device", BlindsModel, null, drawBottomBorder: false);

			view.Add(tableSpeech);
		}

		XTableLayoutView NewPanelTableWithCheckboxHeader(string heading, XObject model, string propertyEnabled = null, bool drawBottomBorder = true)
		{
			var panelTable = NewPanelTable();
			// The speech panels pass false here, which zeroes only the bottom border.
			if (!drawBottomBorder)
				panelTable.Borders = panelTable.Borders.WithBottomSetTo(0);

			var chkTitle = CheckboxHeader(heading, model, propertyEnabled);
			panelTable.Add(chkTitle);

			return panelTable;
		}

		/// <summary>
		/// With no property name the checkbox is left unchecked, disabled and not bold. The "not
		/// available" headings rely on this, and the model is never touched in that case.
		/// </summary>
		XCheckboxView CheckboxHeader(string title, XObject model, string propertyName = null)
		{
			var chk = new XCheckboxView(title, title) { WidthFillParent = true };
			if (propertyName != null)
				chk.BindToSource(nameof(XCheckboxView.Checked), model, propertyName);			
			else
			{
				chk.Checked = false;
				chk.Enabled = false;
				chk.BoldFont = false;
			}
			return chk;
		}

		XCheckboxView SpeechPartCheckbox(string caption, XObject model, string propertyName) // : Propert name is <Prefix>AlarmSpeechStartTournamentEnabled
		{
			var chk = new XCheckboxView(caption, caption) { Margins = new XThickness(12, 3, 0, 0) };
			chk.BindToSource(nameof(XCheckboxView.Checked), model, propertyName);
			return chk;
		}

		XTextView SpeechPartLabel(string caption)
		{
			var txt = Theme2.Text(caption);
			txt.Margins = new XThickness(15, 3, 0, 0);
			return txt;
		}

		XTextEditView EditBox(XObject model, string propertyName) 
		{
			var edit = new XTextEditView
            {
				WidthFillParent = true,
				SingleLine = true,
				WordWrap = true,
				Margins = new XThickness(18, 0, 0, 12),
				BackColor = Color.White,
				PaddingAll = 3,
				BordersAll = 1
			};
			edit.BindToSource(nameof(XTextEditView.Text), model, propertyName);
			return edit;
		}

		/// Return a small custom button with a small font and a small 'start' icon, that runs the given test action when clicked
		XCustomButton NewTestButton(Action clickAction)
		{
			var button = new XCustomButton("");
			button.FontSize = button.FontSize * .8f;
			button.FillParent = false;
			button.Margins = new XThickness(0, 3, 0, 0);
			button.Padding = new XThickness(12, 3, 12, 4);
			button.ImageDrawMethod = XIconDrawMethods.DrawIconStart;
			button.ImageAlignment = XContentAlignment.MiddleLeft;
			// The icon is a square two thirds of the font's pixel size, using integer division.
			// For example, a size of 20 gives 40 / 3 = 13 pixels.
			var imageSize = button.FontSizePixels * 2 / 3;
			button.ImageSize = new Size(imageSize, imageSize);
			button.Click += (s, e) => clickAction();

			return button;
		}

	    XTextView Label(string caption)
		{
			var label = new XTextView(caption) { TextAlign = XContentAlignment.MiddleLeft };
			label.Margins = label.Margins.WithLeftSetTo(24);
			return label;
		}

		void AddCallTheClockSection()
		{
			// Unlike the other alarm sections, this builder does not call UpdateAlarmState. Its
			// summary first appears when the UpdateAlarmState posted after all sections are built
			// runs.
			_callTheClockExpandableView = NewExpandablePanelView("Call the Clock", out var contentTable);
			_callTheClockExpandableView.BindToSource(nameof(XExpandablePanelView.Expanded), BlindsModel, "CallTheClockSectionExpanded");

			AddCallTheClockTimeSetting(contentTable);			
			contentTable.Add(Theme2.Divider());
			AddCallTheClockSoundSettings(contentTable);

			_pageLayout.Add(_callTheClockExpandableView);
		}

		void AddCallTheClockTimeSetting(XLayoutView view)
		{
			var valueComboBoxTime = new XNumericUpDownInt();
			valueComboBoxTime.Margins = valueComboBoxTime.Margins.WithLeftSetTo(24);
			valueComboBoxTime.ValueMinimumContentWidth = XPlatform.MeasureText(Font, "1234").Width;
			valueComboBoxTime.MinValue = _callTheClockSecondsValues[0];
			valueComboBoxTime.MaxValue = _callTheClockSecondsValues[_callTheClockSecondsValues.Length - 1];
			valueComboBoxTime.Value = 30;
			valueComboBoxTime.ValueList = _callTheClockSecondsValues;
			valueComboBoxTime.BindToSource(nameof(XNumericUpDownInt.Value), _callTheClockModel, "TimeAllowedSeconds");

			var callTheClockTimeTable = NewPanelTable();
			callTheClockTimeTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
			callTheClockTimeTable.SetCellView(0, 0, Label("Time allowed:\n(seconds)"));
			callTheClockTimeTable.SetCellView(0, 1, valueComboBoxTime);			
			callTheClockTimeTable.SetColumnWidths(-1, -2);

			view.Add(callTheClockTimeTable);
		}
		
        void AddCallTheClockSoundSettings(XLayoutView contentTable)
		{
			// The prefix comes out as "TimesUp", which gives the properties TimesUpAlarmEnabled,
			// TimesUpAlarmSoundName, TimesUpMaxAlarmLength and TimesUpAlarmSoundPlayLocally on the
			// call-the-clock model.
			AddSoundSettingsCommon(contentTable, _callTheClockModel, "TimesUpAlarmEnabled".Replace("AlarmEnabled", ""), "Wooga", onTestAlarmSound: BlindsModel.SoundCallTheClockTimesUpSoundOnly);
		}

		void AddNotificationsSection()
		{
			var notificationsSectionView = NewExpandablePanelView("Blinds Notification", out var contentTable, AppSubscriptionLevel.NoAds);
			notificationsSectionView.BindToSource(nameof(XExpandablePanelView.Expanded), BlindsModel, "NotificationsSectionExpanded");

			string title, subTitle;
			// Android and debug builds get the lock-screen wording with an explanatory subtitle.
			// Other platforms get the taskbar wording with no subtitle.
			if (XPlatform.IsAndroid || XLog.IsDebug)
			{
				title = "Show Blinds Notification on Lock Screen";
				subTitle = "Ensures alarms remain active when the screen is off and allows you to quickly check the current blinds and remaining time without unlocking your device.";
			}
			else
			{
				title = "Show Blinds Notification icon on the Taskbar";
				subTitle = null;
			}

			var chkNotifyCurrentBlinds = Theme2.CheckboxHeading( title, BlindsModel, "NotificationsEnabled");
			contentTable.Add(chkNotifyCurrentBlinds);

			if (subTitle != null)
			{
				var txtNotifyCurrentBlinds = Theme2.Text(subTitle);
				txtNotifyCurrentBlinds.Margins = new XThickness(36, 0, 18, 0);
				contentTable.Add(txtNotifyCurrentBlinds);
			}

			contentTable.Add(Theme2.EndOfPageBorder(12));
            // The whole notification panel is disabled when the user lacks the notifications
            // feature.
            contentTable.BindToSource(nameof(XView.Enabled), ControlsViewModel, "UserHasFeatureNotifications");

			// Runs once now and again on each change. The summary shows "Enabled" when
			// notifications are on and is empty otherwise.
			BindAndRunNow(BlindsModel, "NotificationsEnabled", () =>
			{
				notificationsSectionView.SummaryText = BlindsModel.NotificationsEnabled ? "Enabled" : "";
			});

			_pageLayout.Add(notificationsSectionView);
		}
    }
}

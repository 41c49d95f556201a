/*
 * Builds the alarm and announcement settings page out of four expandable sections: end-of-level
 * alarm, early warning alarm, call the clock and blinds notification. The constructor creates only
 * an empty scrolling layout with a loading message. The sections are built on first appearance on
 * a background thread, and each one appends its own panel to that shared layout. UpdateAlarmState
 * writes the one-line summary on each alarm panel and sets the test-button states; it is bound to
 * every model property those summaries read. A single sound-picker dialog is shared by all
 * sections and holds the context of whichever section opened it last in fields. Two flags,
 * _soundsDialogLoading and _loading, keep the change handlers from acting when the code itself
 * sets a radio group's checked index.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages
{
    public partial class AlarmsPage : BaseNavPage
    {

        /// <summary>
        /// Builds only the page shell here; the section controls are created later in
        /// OnFirstAppearanceBackgroundThread. Each property read by UpdateAlarmState is bound to
        /// it, so the summaries and test buttons follow later model changes without further wiring.
        /// </summary>
        public AlarmsPage(XPagesViewModel controlsViewModel)
            : base("AlarmsPage", controlsViewModel)
        {
            // Kept in a field because the call-the-clock bindings below, the summary code and the
            // call-the-clock controls all read this model rather than BlindsModel.
            _callTheClockModel = BlindsModel.SidebarModel.CallTheClockModel;
            Title = "Alarms and Announcements";

            _pageLayout = new XLinearLayoutView("PageLayout");
            _pageLayout.WidthFillParent = true;
            _pageLayout.VerticalScrolling = true;
            // The loading message stays in the layout until every section has been added, then
            // OnFirstAppearanceBackgroundThread removes it.
            AddLoadingMessage(_pageLayout);
            ContentView = _pageLayout;

            // Update buttons enabled status

            Bind(ControlsViewModel, nameof(XPagesViewModel.UserHasFeatureEarlyWarningAlarm), UpdateAlarmState);

            // The end-of-level summary and test button depend on these four properties.
            Bind(BlindsModel, nameof(BlindsModel.EndOfLevelAlarmEnabled), UpdateAlarmState);
            Bind(BlindsModel, nameof(BlindsModel.EndOfLevelAlarmSoundName), UpdateAlarmState);
            Bind(BlindsModel, nameof(BlindsModel.AlarmVibrate), UpdateAlarmState);
            Bind(BlindsModel, nameof(BlindsModel.AlarmSpeechEnabled), UpdateAlarmState);

            // The early warning summary also shows the seconds value, so EarlyWarningAlarmSeconds
            // is bound as well as the sound, vibrate and speech flags.
            Bind(BlindsModel, nameof(BlindsModel.EarlyWarningAlarmEnabled), UpdateAlarmState);
            Bind(BlindsModel, nameof(BlindsModel.EarlyWarningAlarmSeconds), UpdateAlarmState);
            Bind(BlindsModel, nameof(BlindsModel.EarlyWarningAlarmSoundName), UpdateAlarmState);
            Bind(BlindsModel, nameof(BlindsModel.EarlyWarningAlarmVibrate), UpdateAlarmState);
            Bind(BlindsModel, nameof(BlindsModel.EarlyWarningAlarmSpeechEnabled), UpdateAlarmState);

            // Only time allowed, enabled flag and sound name appear in the call-the-clock summary,
            // so only these three are bound.
            Bind(_callTheClockModel, nameof(XCallTheClockModel.TimeAllowedSeconds), UpdateAlarmState);
            Bind(_callTheClockModel, nameof(XCallTheClockModel.TimesUpAlarmEnabled), UpdateAlarmState);
            Bind(_callTheClockModel, nameof(XCallTheClockModel.TimesUpAlarmSoundName), UpdateAlarmState);

            // UpdateAlarmState null-checks each panel field, so this call only affects panels that
            // already exist.
            UpdateAlarmState();
            
        }

        /// <summary>
        /// Sections appear in the order they are added here, because each Add method appends its
        /// panel to _pageLayout. The loading message is removed only after all four exist.
        /// UpdateAlarmState is then posted to the UI thread so the summaries are refreshed there
        /// once every panel field is set.
        /// </summary>
        protected override void OnFirstAppearanceBackgroundThread()
        {
            AddSection(_pageLayout, AddEndOfLevelAlarmSection);
            AddSection(_pageLayout, AddEarlyWarningAlarmSection);
            AddSection(_pageLayout, AddCallTheClockSection);
            AddSection(_pageLayout, AddNotificationsSection);
            RemoveLoadingMessage(_pageLayout);
            XObject.PostToUIThread(UpdateAlarmState);

            XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Ringtone, false);
        }

        /// <summary>
        /// Each block is skipped while its panel field is still null, because bindings made in the
        /// constructor can fire before the sections are built. A summary is made by appending each
        /// active output followed by ", " and then trimming trailing commas and spaces. Example:
        /// sound "Bell" on, vibrate on and supported, speech off gives "Bell, Vibrate, ", which
        /// becomes "Bell, Vibrate". An empty result shows "Off".
        /// </summary>
        private void UpdateAlarmState()
        {
            if (_endOfLevelExpandableView != null)
            {
                // Reads only the three model flags. The device support checks below apply to the
                // summary text, not to this button.
                _btnTestEndOfLevel.Enabled = BlindsModel.EndOfLevelAlarmEnabled || BlindsModel.AlarmVibrate || BlindsModel.AlarmSpeechEnabled;

                string alarmSounds = "";
                if (BlindsModel.EndOfLevelAlarmEnabled)
                {
                    alarmSounds += BlindsModel.EndOfLevelAlarmSoundName + ", ";
                }
                // Vibrate and speech are counted only when the device supports them, so a stored
                // true flag on a device without that support adds nothing, and the summary can
                // read "Off".
                if (BlindsModel.AlarmVibrate && XPlatform.Native.SupportsVibrate)
                {
                    alarmSounds += "Vibrate, ";
                }
                if (BlindsModel.AlarmSpeechEnabled && XPlatform.Native.SupportsTextToSpeech)
                {
                    alarmSounds += "Speech, ";
                }
                if (string.IsNullOrEmpty(alarmSounds))
                {
                    _endOfLevelExpandableView.SummaryText = "Off";
                }
                else
                {
                    // TrimEnd removes every trailing comma and space, including any that end the
                    // sound name itself.
                    _endOfLevelExpandableView.SummaryText = alarmSounds.TrimEnd(',', ' ');
                }
            }

            if (_earlyWarningExpandableView != null)
            {
                // Both the user's feature and the model's HasEarlyWarningAlarm must be true.
                // Otherwise the panel reads "Off" and the test button is disabled, whatever the
                // individual sound, vibrate and speech settings are.
                if (!ControlsViewModel.UserHasFeatureEarlyWarningAlarm || !BlindsModel.HasEarlyWarningAlarm)
                {
                    _btnTestEarlyWarning.Enabled = false;

                    _earlyWarningExpandableView.SummaryText = "Off";
                }
                else
                {
                    // In this branch HasEarlyWarningAlarm is already known to be true, so the
                    // button ends up enabled.
                    _btnTestEarlyWarning.Enabled = BlindsModel.HasEarlyWarningAlarm;

                    string alarmSounds = "";
                    if (BlindsModel.EarlyWarningAlarmEnabled)
                    {
                        alarmSounds += BlindsModel.EarlyWarningAlarmSoundName + ", ";
                    }
                    if (BlindsModel.EarlyWarningAlarmVibrate && XPlatform.Native.SupportsVibrate)
                    {
                        alarmSounds += "Vibrate, ";
                    }
                    if (BlindsModel.EarlyWarningAlarmSpeechEnabled && XPlatform.Native.SupportsTextToSpeech)
                    {
                        alarmSounds += "Speech, ";
                    }
                    if (string.IsNullOrEmpty(alarmSounds))
                    {
                        _earlyWarningExpandableView.SummaryText = "Off";
                    }
                    else
                    {
                        // The seconds prefix is added only when at least one output is active.
                        // Example: 30 seconds with sound "Chime" and supported speech gives "30
                        // Secs, Chime, Speech".
                        _earlyWarningExpandableView.SummaryText = BlindsModel.EarlyWarningAlarmSeconds + " Secs, " + alarmSounds.TrimEnd(',', ' ');
                    }
                }
            }

            if (_callTheClockExpandableView != null)
            {
                // The time is always shown, and the sound name is added only when the times-up
                // alarm is enabled. Example: 60 and "Bell" give "60 Secs, Bell"; with the alarm
                // off the summary is "60 Secs".
                string timeSeconds = _callTheClockModel.TimeAllowedSeconds + " Secs";

                if (_callTheClockModel.TimesUpAlarmEnabled)
                {
                    timeSeconds += ", " + _callTheClockModel.TimesUpAlarmSoundName;
                }
                _callTheClockExpandableView.SummaryText = timeSeconds;
            }
        }

        // --- End-of-Level Alarm ---

        private void AddEndOfLevelAlarmSection()
        {
            XTableLayoutView to;
            // NewExpandablePanelView returns the panel and hands back its content table through
            // the out parameter. Everything in this section is added to that table.
            _endOfLevelExpandableView = NewExpandablePanelView("End-of-Level Alarm", out to);
            // The panel's expanded state is bound to a BlindsModel property rather than kept only
            // in the view.
            _endOfLevelExpandableView.BindToSource(nameof(XExpandablePanelView.Expanded), BlindsModel, nameof(BlindsModel.EndOfLevelAlarmSectionExpanded));

            // The top button plays the full level-change alarm with speech, unlike the sound-only
            // test inside the sound settings row.
            _btnTestEndOfLevel = NewThinButton("End-of-Level Alarm", BlindsModel.SoundLevelChangeAlarmAndSpeech, XIconDrawMethods.DrawIconStart);
            to.Add(_btnTestEndOfLevel);
            to.SetCellAlignment(_btnTestEndOfLevel, XContentAlignment.MiddleCenter);

            to.Add(Theme2.Divider());

            // The sound settings take the model and property names as strings, so the same builder
            // also serves the call-the-clock model.
            AddSoundSettings(to, BlindsModel, nameof(XBlindsModel.EndOfLevelAlarmEnabled), nameof(XBlindsModel.EndOfLevelAlarmSoundName), nameof(XBlindsModel.MaxAlarmLength), BlindsModel.SoundEndOfLevelAlarmSoundOnly);

            // AddVibrateSettings always reads and writes BlindsModel, so only BlindsModel property
            // names can be passed to it.
            AddVibrateSettings(to, nameof(XBlindsModel.AlarmVibrate), nameof(XBlindsModel.AlarmVibrateNum), BlindsModel.EndOfLevelAlarmDoVibrate);

            AddEndOfLevelSpeechSettings(to);


            // Called once the panel field and test button are both set, so the summary is filled
            // straight away instead of waiting for the posted call in
            // OnFirstAppearanceBackgroundThread.
            UpdateAlarmState();
            // The panel joins the page only after all of its content has been built.
            _pageLayout.Add(_endOfLevelExpandableView);
        }

        // --- Early Warning Alarm ---

        private void AddEarlyWarningAlarmSection()
        {
            XTableLayoutView to;
            // Built the same way as the end-of-level section, but every control below is also tied
            // to the user's early warning feature.
            _earlyWarningExpandableView = NewExpandablePanelView("Early Warning Alarm", out to, AppSubscriptionLevel.NoAds);
            _earlyWarningExpandableView.BindToSource(nameof(XExpandablePanelView.Expanded), BlindsModel, nameof(BlindsModel.EarlyWarningAlarmSectionExpanded));

            _btnTestEarlyWarning = NewThinButton("Early Warning Alarm", BlindsModel.SoundEarlyWarningAlarm, XIconDrawMethods.DrawIconStart);
            to.Add(_btnTestEarlyWarning);
            to.SetCellAlignment(_btnTestEarlyWarning, XContentAlignment.MiddleCenter);

            to.Add(Theme2.Divider());

            AddEarlyWarningTimeSetting(to);

            // Passing the feature property name makes AddSoundSettings bind the sound button,
            // length spinner and test button Enabled to that feature.
            AddSoundSettings(
                to,
                BlindsModel,
                nameof(XBlindsModel.EarlyWarningAlarmEnabled),
                nameof(XBlindsModel.EarlyWarningAlarmSoundName),
                nameof(XBlindsModel.EarlyWarningMaxAlarmLength),
                BlindsModel.SoundEarlyWarningAlarmSoundOnly,
                nameof(XPagesViewModel.UserHasFeatureEarlyWarningAlarm)
            );

            AddVibrateSettings(to, nameof(XBlindsModel.EarlyWarningAlarmVibrate), nameof(XBlindsModel.EarlyWarningAlarmVibrateNum), BlindsModel.EarlyWarningAlarmDoVibrate, 
                nameof(XPagesViewModel.UserHasFeatureEarlyWarningAlarm));

            AddEarlyWarningSpeechSettings(to);

            // Disabling the content table as well covers the controls that have no feature binding
            // of their own, such as the checkbox headers.
            to.BindToSource(nameof(XTableLayoutView.Enabled), ControlsViewModel, nameof(XPagesViewModel.UserHasFeatureEarlyWarningAlarm));

            // As in the end-of-level section, this fills the summary now that
            // _earlyWarningExpandableView and _btnTestEarlyWarning exist.
            UpdateAlarmState();
            _pageLayout.Add(_earlyWarningExpandableView);
        }

        /// <summary>
        /// The spinner steps through _earlyWarningSecondsValues. Its minimum and maximum are taken
        /// from the first and last entries, so that array must stay sorted ascending and non-empty.
        /// The value width is measured from a four-character sample so the box keeps a fixed
        /// minimum width.
        /// </summary>
        void AddEarlyWarningTimeSetting(XLayoutView parentPanel)
        {
            var nudSeconds = new XNumericUpDownInt();
            nudSeconds.Margins = nudSeconds.Margins.WithLeftSetTo(24);
            nudSeconds.ValueMinimumContentWidth = XPlatform.MeasureText(Font, "1234", MeasureTextFlags.NoPadding | MeasureTextFlags.SingleLine).Width;
            nudSeconds.MinValue = _earlyWarningSecondsValues[0];
            nudSeconds.MaxValue = _earlyWarningSecondsValues[_earlyWarningSecondsValues.Length - 1];
            // 30 is a starting value set before the spinner is bound to EarlyWarningAlarmSeconds.
            nudSeconds.Value = 30;
            nudSeconds.ValueList = _earlyWarningSecondsValues;
            nudSeconds.BindToSource(nameof(XNumericUpDownInt.Value), BlindsModel, nameof(BlindsModel.EarlyWarningAlarmSeconds));
            // Only the spinner is tied to the feature flag here; the label beside it has no such
            // binding.
            nudSeconds.BindToSource(nameof(XNumericUpDownInt.Enabled), ControlsViewModel, nameof(XPagesViewModel.UserHasFeatureEarlyWarningAlarm));

            var panelTable = NewPanelTable();
            panelTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
            panelTable.SetCellView(0, 0, Label("Seconds before\nend-of-level:"));
            panelTable.SetCellView(0, 1, nudSeconds);
            panelTable.SetColumnWidths(-1f, -2f);

            parentPanel.Add(panelTable);
        }

        /// <summary>
        /// Allowed early warning times in seconds, from 5 to 300. Entry 0 and the last entry become
        /// the spinner's MinValue and MaxValue.
        /// </summary>
        readonly int[] _earlyWarningSecondsValues = { 5, 10, 15, 20, 30, 45, 60, 90, 120, 180, 240, 300 };

        // --- Sound settings ---

        void AddSoundSettings(XLayoutView parentPanel, XObject model, string propertyAlarmEnabled, string propertyAlarmSoundName, string propertyMaxAlarmLength, Action onTestAlarmSound,
            string propertyUserHasFeature = null)
        {
            // The header checkbox is bound to the alarm-enabled property. Table1 below is shown
            // only while that property is true.
            var panelTable = NewPanelTableWithCheckboxHeader("Sound", model, propertyAlarmEnabled);

            var btnSoundName = new XCustomButton();
            btnSoundName.Margins = btnSoundName.Margins.WithLeftSetTo(12);
            // All sections open the one shared dialog, passing their own model, property names and
            // test action so the dialog knows which settings to change.
            btnSoundName.Click += (s, e) => ShowSoundsListDialog(model, propertyAlarmEnabled, propertyAlarmSoundName, onTestAlarmSound);
            // When propertyUserHasFeature is null, as it is for the end-of-level and
            // call-the-clock sections, these controls get no Enabled binding.
            if (propertyUserHasFeature != null) btnSoundName.BindToSource(nameof(XCustomButton.Enabled), ControlsViewModel, propertyUserHasFeature);

            var nudMaxAlarmLength = Theme2.NumericUpDownInt(1, 20, 1, model, propertyMaxAlarmLength);
            nudMaxAlarmLength.WidthFillParent = false;
            nudMaxAlarmLength.ValueTextAlign = XContentAlignment.MiddleCenter;
            if (propertyUserHasFeature != null) nudMaxAlarmLength.BindToSource(nameof(XNumericUpDownInt.Enabled), ControlsViewModel, propertyUserHasFeature);

            var btnTestSound = NewTestButton(onTestAlarmSound);
            if (propertyUserHasFeature != null) btnTestSound.BindToSource(nameof(XCustomButton.Enabled), ControlsViewModel, propertyUserHasFeature);

            var table1 = new XTableLayoutView();
            table1.SetCellView(0, 0, Label("Selected sound:"));
            table1.SetCellView(0, 1, btnSoundName);
            table1.SetCellView(0, 2, btnTestSound);
            table1.SetCellView(1, 0, Label("Maximum length:\n(seconds)"));
            table1.SetCellView(1, 1, nudMaxAlarmLength);
            // The length spinner spans the sound-name and test-button columns of the row above.
            table1.SetColSpan(nudMaxAlarmLength, 2);

            table1.SetCellAlignment(nudMaxAlarmLength, XContentAlignment.MiddleLeft);

            table1.SetCellAlignment(btnTestSound, XContentAlignment.MiddleRight);
            table1.SetCellAlignment(nudMaxAlarmLength, XContentAlignment.MiddleLeft);
            table1.WidthFillParent = true;

            table1.SetColumnWidths(-1f, -2f, -1f);

            Bind(model, propertyAlarmEnabled, table1, nameof(XLayoutView.Visible));
            // The sound button's text shows the selected sound name and changes with it.
            Bind(model, propertyAlarmSoundName, btnSoundName, nameof(XButtonBase.Text));
            panelTable.Add(table1);
            parentPanel.Add(panelTable);
        }

        // --- Sounds List ---

        private XDialogBox ShowSoundsListDialog(XObject model, string propertyAlarmEnabled, string propertyAlarmName, Action onTestAlarmSound)
        {
            if (!RequestReadExternalStorage(() =>
            {
                _soundsDialog = null;
                ShowSoundsListDialog(model, propertyAlarmEnabled, propertyAlarmName, onTestAlarmSound);
            }))
            {
                return null;
            }

            // The dialog is built once and reused on later openings until the storage callback
            // clears it.
            if (_soundsDialog == null)
            {
                CreateSoundsDialog();
            }

            // The context fields are overwritten on every opening, so the change handler always
            // acts on the section that opened the dialog last. _soundsDialogLoading is true while
            // the current sound is checked, so the handler stores the name but does not enable the
            // alarm or play a preview.
            _soundsDialogLoading = true;
            _soundsDialogModel = model;
            _soundsDialogPropertyAlarmEnabled = propertyAlarmEnabled;
            _soundsDialogPropertyAlarmName = propertyAlarmName;
            _soundsDialogOnTestAlarmSound = onTestAlarmSound;
            _soundsDialogGroup.CheckedIndex = _soundsDialogGroup.IndexOf(model.StringProperty(propertyAlarmName));
            _soundsDialogLoading = false;

            _soundsDialog.Show();

            return _soundsDialog;
        }

        /// <summary>
        /// Fills one scrolling layout with four optional lists: app sounds, alarm sounds,
        /// notification sounds and ringtones. The local AddSounds reads whichever list soundNames
        /// holds at the moment it is called, so each reassignment must come before its call. A null
        /// or empty list adds neither a heading nor buttons.
        /// </summary>
        private void CreateSoundsDialog()
        {
            var layout = new XLinearLayoutView();
            layout.VerticalScrolling = true;
            layout.Padding = new XThickness(10, 0, 0, 0);

            // The internal names are copied into a new list before being shown.
            List<string> soundNames = new List<string>(BlindsModel.AlarmOps.InternalAlarmSoundNames);
            AddSounds("Blinds Are Up! Media Sounds");

            soundNames = XPlatform.Native.GetSystemSoundNames(XSystemSoundType.AlarmSound, true);
            AddSounds("Alarm Sounds");

            soundNames = XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Notification, false);
            // The same notification query is labelled "System Sounds" on Windows and "Notification
            // Sounds" elsewhere.
            AddSounds(XPlatform.IsWindows ? "System Sounds" : "Notification Sounds");

            soundNames = XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Ringtone, false);
            AddSounds("Ringtones");

            // The group is built only after every list has been added, so that AddRadioButtonsFrom
            // collects the radio buttons of all four lists into one group.
            _soundsDialogGroup = new XRadioButtonGroup(null);
            _soundsDialogGroup.AddRadioButtonsFrom(layout);
            // The sender is passed on because the handler reads the checked button from the group
            // itself.
            _soundsDialogGroup.CheckedViewChanged += (s, e) => _soundsDialogGroup_CheckedViewChanged(s);

            _soundsDialog = new XDialogBox();
            _soundsDialog.Caption = "Select Sound";
            _soundsDialog.DialogView = layout;

            void AddSounds(string heading)
            {
                if (soundNames != null && soundNames.Count > 0)
                {
                    layout.Add(Theme2.Heading(heading));
                    foreach (var soundName in soundNames)
                    {
                        var rb = Theme2.RadioButton(soundName);
                        rb.WidthFillParent = true;
                        layout.Add(rb);
                    }
                }
            }
        }

        /// <summary>
        /// Stops any preview still playing, then stores the checked button's text as the sound name
        /// of the section that opened the dialog. Only a choice made by the user, when neither
        /// state restore nor dialog loading is under way, also turns that alarm on and plays its
        /// test action.
        /// </summary>
        private void _soundsDialogGroup_CheckedViewChanged(object sender)
        {
            XPlatform.Native.StopSystemSound();

            var radioButtonGroup = sender as XRadioButtonGroup;
            // If the sender is not a radio button group, the handler returns after the assertion
            // without changing the model.
            if (!XLog.AssertNotNull(radioButtonGroup, nameof(radioButtonGroup))) return;
            var checkedIndex = radioButtonGroup.CheckedIndex;
            var checkedView = radioButtonGroup.GetRadioButtonViewAt(checkedIndex);
            string newAlarmSoundName = checkedView.Text;

            // The name is written even during loading or state restore; only the enable step and
            // the preview are skipped then.
            _soundsDialogModel.SetProperty(_soundsDialogPropertyAlarmName, newAlarmSoundName);

            if (!BlindsModel.RestoringState && !_soundsDialogLoading)
            {
                _soundsDialogModel.SetProperty(_soundsDialogPropertyAlarmEnabled, true);
                _soundsDialogOnTestAlarmSound.Invoke();
            }
        }

        // --- Vibrate settings ---

        void AddVibrateSettings(XLayoutView panelTable, string propertyAlarmVibrateEnabled, string propertyAlarmVibrateNum, Action doVibrate,
            string propertyUserHasFeature = null)
        {
            // On devices without vibration, only a disabled, unchecked header reading "not
            // available" is added.
            if (XPlatform.Native.SupportsVibrate)
            {
                var headingPanelTable = NewPanelTableWithCheckboxHeader("Vibrate", BlindsModel, propertyAlarmVibrateEnabled);

                var radioButtons = new XLinearLayoutView();
                radioButtons.WidthFillParent = true;
                radioButtons.Orientation = XOrientation.Horizontal;
                radioButtons.WrapContents = true;
                radioButtons.Padding = radioButtons.Padding.WithLeftSetTo(24);
                // Button order sets the index cast to XBlindsModel.AlarmVibrateType below, so it
                // must match that enum's values: Short, Long, Repeated.
                radioButtons.Add(new XRadioButtonView("Short"));
                radioButtons.Add(new XRadioButtonView("Long"));
                radioButtons.Add(new XRadioButtonView("Repeated"));

                var alarmVibrateGroup = new XRadioButtonGroup(new XEnumIntConverter(typeof(XBlindsModel.AlarmVibrateType)));
                alarmVibrateGroup.AddRadioButtonsFrom(radioButtons);
                // Short is passed as the default when the group's starting choice is read from the
                // model.
                alarmVibrateGroup.CheckedIndex = (int)BlindsModel.GetProperty<XBlindsModel.AlarmVibrateType>(propertyAlarmVibrateNum, XBlindsModel.AlarmVibrateType.Short);
                alarmVibrateGroup.CheckedViewChanged += (s, e) =>
                {
                    // _loading is set while the model binding below moves the checked button, so a
                    // change coming from the model does not write itself back, turn vibrate on or
                    // vibrate the device.
                    if (_loading) return;
                    try
                    {
                        // Any exception from setting the property is discarded, and the
                        // enable-and-preview step below still runs.
                        BlindsModel.SetProperty(propertyAlarmVibrateNum, (XBlindsModel.AlarmVibrateType)alarmVibrateGroup.CheckedIndex);
                    }
                    catch
                    {
                    }
                    // A user choice turns vibrate on and gives an immediate preview, except while
                    // the model is restoring state.
                    if (!BlindsModel.RestoringState)
                    {
                        BlindsModel.SetProperty(propertyAlarmVibrateEnabled, true);
                        doVibrate.Invoke();
                    }
                };

                // Keeps the radio group in step when the vibrate type changes in the model. The
                // _loading flag around the change silences the handler above.
                Bind(BlindsModel, propertyAlarmVibrateNum, () =>
                {
                    _loading = true;
                    alarmVibrateGroup.CheckedIndex = (int)BlindsModel.GetProperty<XBlindsModel.AlarmVibrateType>(propertyAlarmVibrateNum, XBlindsModel.AlarmVibrateType.Short);
                    _loading = false;
                }, false);


                var btnTestVibrate = NewTestButton(doVibrate);
                if (propertyUserHasFeature != null)
                    btnTestVibrate.BindToSource(nameof(XCustomButton.Enabled), ControlsViewModel, propertyUserHasFeature);

                var settingsPanelTable = new XTableLayoutView();
                settingsPanelTable.WidthFillParent = true;
                settingsPanelTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
                settingsPanelTable.SetCellView(0, 0, radioButtons);
                settingsPanelTable.SetCellView(0, 1, btnTestVibrate);
                settingsPanelTable.SetColumnWidths(-2f, -1f);
                // The pattern buttons and test button are shown only while vibrate is enabled.
                Bind(BlindsModel, propertyAlarmVibrateEnabled, settingsPanelTable, nameof(XLayoutView.Visible));
                headingPanelTable.Add(settingsPanelTable);
                panelTable.Add(headingPanelTable);
            }
            else
            {
                // No model or property is given, so CheckboxHeader makes this header a disabled,
                // unchecked label.
                var headingPanelTable = NewPanelTableWithCheckboxHeader("Vibrate - not available on this device", null);
                panelTable.Add(headingPanelTable);
            }
        }

        // --- Speech settings ---

        void AddEndOfLevelSpeechSettings(XLayoutView panelTable)
        {
            // Each speech part takes one row with its checkbox and test button, then a row below
            // holding its text editor across both columns; rowNum counts the rows. Each part's
            // editors and test button are enabled by that part's own flag, and the whole parts
            // table is visible only while AlarmSpeechEnabled is true.
            if (XPlatform.Native.SupportsTextToSpeech)
            {
                // The bottom border is removed from this last block of the section.
                var headingPanelTable = NewPanelTableWithCheckboxHeader("Speech", BlindsModel, nameof(XBlindsModel.AlarmSpeechEnabled), false);


                var speechPartsPanelTable = new XTableLayoutView();
                speechPartsPanelTable.WidthFillParent = true;
                speechPartsPanelTable.SetColumnWidths(-2f, -1f);
                speechPartsPanelTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
                int rowNum = 0;
                // Start of tournament part

                var cbStartTournament = SpeechPartCheckbox("Start of tournament:", BlindsModel, nameof(XBlindsModel.AlarmSpeechStartTournamentEnabled));
                var btnTestStartTournament = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakStartTournament());

                var etStartTournament = EditBox(BlindsModel, nameof(XBlindsModel.AlarmSpeechStartTournament));
                etStartTournament.BindToSource(nameof(XView.Enabled), BlindsModel, nameof(XBlindsModel.AlarmSpeechStartTournamentEnabled));
                btnTestStartTournament.BindToSource(nameof(XView.Enabled), BlindsModel, nameof(XBlindsModel.AlarmSpeechStartTournamentEnabled));

                speechPartsPanelTable.SetCellView(rowNum, 0, cbStartTournament);
                speechPartsPanelTable.SetCellView(rowNum, 1, btnTestStartTournament);
                rowNum++;
                speechPartsPanelTable.SetCellView(rowNum, 0, etStartTournament);
                // The editor row is merged across the checkbox and test-button columns.
                speechPartsPanelTable.SetColSpan(rowNum, 0, 2);
                rowNum++;

                // New Level part

                var cbNewLevel = SpeechPartCheckbox("New level:", BlindsModel, nameof(XBlindsModel.AlarmSpeechNewLevelEnabled));
                var btnTestNewLevel = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakBlindsAreUp());

                var etNewLevel = EditBox(BlindsModel, nameof(XBlindsModel.AlarmSpeechNewLevel));
                etNewLevel.BindToSource(nameof(XView.Enabled), BlindsModel, nameof(XBlindsModel.AlarmSpeechNewLevelEnabled));
                btnTestNewLevel.BindToSource(nameof(XView.Enabled), BlindsModel, nameof(XBlindsModel.AlarmSpeechNewLevelEnabled));

                speechPartsPanelTable.SetCellView(rowNum, 0, cbNewLevel);
                speechPartsPanelTable.SetCellView(rowNum, 1, btnTestNewLevel);
                rowNum++;

                speechPartsPanelTable.SetCellView(rowNum, 0, etNewLevel);
                speechPartsPanelTable.SetColSpan(rowNum, 0, 2);
                rowNum++;

                // Blinds and Ante part

                var cbBlindsAndAnte = SpeechPartCheckbox("Blinds and Ante:", BlindsModel, nameof(XBlindsModel.AlarmSpeechBlindAmountsEnabled));

                // One flag, AlarmSpeechBlindAmountsEnabled, enables this test button and both
                // intro editors below.
                var btnTestBlindsAndAnte = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakBlindAmounts());
                btnTestBlindsAndAnte.BindToSource(nameof(XView.Enabled), BlindsModel, nameof(XBlindsModel.AlarmSpeechBlindAmountsEnabled));

                speechPartsPanelTable.SetCellView(rowNum, 0, cbBlindsAndAnte);
                speechPartsPanelTable.SetCellView(rowNum, 1, btnTestBlindsAndAnte);
                rowNum++;

                var etBlindsIntroMess = EditBox(BlindsModel, nameof(XBlindsModel.AlarmSpeechBlindAmountsIntro));
                // The small bottom margin separates the two stacked intro editors.
                etBlindsIntroMess.Margins = etBlindsIntroMess.Margins.WithBottomSetTo(3);
                etBlindsIntroMess.BindToSource(nameof(XView.Enabled), BlindsModel, nameof(XBlindsModel.AlarmSpeechBlindAmountsEnabled));

                var etAnteIntroMess = EditBox(BlindsModel, nameof(XBlindsModel.AlarmSpeechAnteAmountIntro));
                etAnteIntroMess.BindToSource(nameof(XView.Enabled), BlindsModel, nameof(XBlindsModel.AlarmSpeechBlindAmountsEnabled));

                // Nested two-column table holding the blinds and ante intro labels and editors.
                // Its left margin indents it under the part's checkbox.
                var claPanelNameStartEndBreak = new XTableLayoutView();
                claPanelNameStartEndBreak.WidthFillParent = true;
                claPanelNameStartEndBreak.Margins = claPanelNameStartEndBreak.Margins.WithLeftSetTo(18);
                claPanelNameStartEndBreak.SetColumnWidths(-1f, -2f);
                claPanelNameStartEndBreak.SetCellView(0, 0, new XTextView("Blinds intro:"));
                claPanelNameStartEndBreak.SetCellView(0, 1, etBlindsIntroMess);
                claPanelNameStartEndBreak.SetCellView(1, 0, new XTextView("Ante intro:"));
                claPanelNameStartEndBreak.SetCellView(1, 1, etAnteIntroMess);

                speechPartsPanelTable.SetCellView(rowNum, 0, claPanelNameStartEndBreak);
                speechPartsPanelTable.SetColSpan(rowNum, 0, 2);
                rowNum++;


                // Break Announcement part

                var cbBreakAnnouncement = SpeechPartCheckbox("Break announcement:", BlindsModel, nameof(XBlindsModel.AlarmSpeechBreakAnnouncementEnabled));
                var btnTestBreakAnnouncement = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakBreakAnnouncement());

                var etBreakAnState = EditBox(BlindsModel, nameof(XBlindsModel.AlarmSpeechBreakAnnouncement));
                etBreakAnState.BindToSource(nameof(XView.Enabled), BlindsModel, nameof(XBlindsModel.AlarmSpeechBreakAnnouncementEnabled));
                btnTestBreakAnnouncement.BindToSource(nameof(XView.Enabled), BlindsModel, nameof(XBlindsModel.AlarmSpeechBreakAnnouncementEnabled));

                speechPartsPanelTable.SetCellView(rowNum, 0, cbBreakAnnouncement);
                speechPartsPanelTable.SetCellView(rowNum, 1, btnTestBreakAnnouncement);
                rowNum++;

                speechPartsPanelTable.SetCellView(rowNum, 0, etBreakAnState);
                speechPartsPanelTable.SetColSpan(rowNum, 0, 2);
                rowNum++;

                // Add to heading

                headingPanelTable.Add(speechPartsPanelTable);
                Bind(BlindsModel, nameof(XBlindsModel.AlarmSpeechEnabled), speechPartsPanelTable, nameof(XView.Visible));
                panelTable.Add(headingPanelTable);
            }
            else
            {

                // Property name null makes the header unchecked and disabled on devices without
                // text to speech.
                var headingPanelTable = NewPanelTableWithCheckboxHeader("Speech - not available on this device", BlindsModel, null, false);

                panelTable.Add(headingPanelTable);
            }
        }

        /// <summary>
        /// Same row layout as the end-of-level speech settings, but each part has a plain label
        /// instead of a checkbox. Its editors and test buttons are therefore enabled by the user's
        /// early warning feature, not by per-part flags. The parts table is visible only while
        /// EarlyWarningAlarmSpeechEnabled is true.
        /// </summary>
        void AddEarlyWarningSpeechSettings(XLayoutView panelTable)
        {
            if (XPlatform.Native.SupportsTextToSpeech)
            {
                var headingPanelTable = NewPanelTableWithCheckboxHeader("Speech", BlindsModel, nameof(XBlindsModel.EarlyWarningAlarmSpeechEnabled), false);


                var speechPartsPanelTable = new XTableLayoutView();
                speechPartsPanelTable.WidthFillParent = true;
                speechPartsPanelTable.SetColumnWidths(-2f, -1f);
                speechPartsPanelTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
                int rowNum = 0;
                // Level Alarm part
                var levelAlmLabel = SpeechPartLabel("Early Warning for end of Level:");
                var btnTestLevelAlarm = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakEarlyWarningLevelAlarm());

                var etLevelAlarm = EditBox(BlindsModel, nameof(XBlindsModel.EarlyWarningAlarmLevelSpeech));
                etLevelAlarm.BindToSource(nameof(XView.Enabled), ControlsViewModel, nameof(XPagesViewModel.UserHasFeatureEarlyWarningAlarm));
                btnTestLevelAlarm.BindToSource(nameof(XView.Enabled), ControlsViewModel, nameof(XPagesViewModel.UserHasFeatureEarlyWarningAlarm));

                speechPartsPanelTable.SetCellView(rowNum, 0, levelAlmLabel);
                speechPartsPanelTable.SetCellView(rowNum, 1, btnTestLevelAlarm);
                rowNum++;
                speechPartsPanelTable.SetCellView(rowNum, 0, etLevelAlarm);
                speechPartsPanelTable.SetColSpan(rowNum, 0, 2);
                rowNum++;

                // Break Alarm part
                var breakAlmLabel = SpeechPartLabel("Early Warning for end of Break:");
                var btnTestBreakAlarm = NewTestButton(() => BlindsModel.AlarmOps.TestSpeakEarlyWarningBreakAlarm());

                var etBreakAlarm = EditBox(BlindsModel, nameof(XBlindsModel.EarlyWarningAlarmBreakSpeech));
                etBreakAlarm.BindToSource(nameof(XView.Enabled), ControlsViewModel, nameof(XPagesViewModel.UserHasFeatureEarlyWarningAlarm));
                btnTestBreakAlarm.BindToSource(nameof(XView.Enabled), ControlsViewModel, nameof(XPagesViewModel.UserHasFeatureEarlyWarningAlarm));

                speechPartsPanelTable.SetCellView(rowNum, 0, breakAlmLabel);
                speechPartsPanelTable.SetCellView(rowNum, 1, btnTestBreakAlarm);
                rowNum++;
                speechPartsPanelTable.SetCellView(rowNum, 0, etBreakAlarm);
                speechPartsPanelTable.SetColSpan(rowNum, 0, 2);
                rowNum++;

                // Add to heading

                headingPanelTable.Add(speechPartsPanelTable);
                Bind(BlindsModel, nameof(XBlindsModel.EarlyWarningAlarmSpeechEnabled), speechPartsPanelTable, nameof(XView.Visible));
                panelTable.Add(headingPanelTable);
            }
            else
            {

                var headingPanelTable = NewPanelTableWithCheckboxHeader("Speech - not available on this device", BlindsModel, null, false);

                panelTable.Add(headingPanelTable);
            }
        }

        /// <summary>
        /// Returns a panel table whose first child is the header checkbox; callers add their
        /// content after it. bottomBorder false sets the table's bottom border to 0.
        /// </summary>
        XTableLayoutView NewPanelTableWithCheckboxHeader(string text, XObject model, string propertyName = null, bool bottomBorder = true)
        {
            var panelTable = NewPanelTable();
            if (!bottomBorder)
            {
                panelTable.Borders = panelTable.Borders.WithBottomSetTo(0);
            }
            var headingCheckbox = CheckboxHeader(text, model, propertyName);
            panelTable.Add(headingCheckbox);
            return panelTable;
        }

        /// <summary>
        /// With a property name the checkbox is bound to that model property. Without one it
        /// becomes a disabled, unchecked, non-bold label, and the model argument is never read,
        /// which is why callers may pass null.
        /// </summary>
        XCheckboxView CheckboxHeader(string text, XObject model, string propertyName = null)
        {
            var checkboxHeading = new XCheckboxView(text, text);
            checkboxHeading.WidthFillParent = true;
            if (propertyName != null)
            {
                checkboxHeading.BindToSource(nameof(XCheckboxView.Checked), model, propertyName);
            }
            else
            {
                checkboxHeading.Checked = false;
                checkboxHeading.Enabled = false;
                checkboxHeading.BoldFont = false;
            }
            return checkboxHeading;
        }

        /// <summary>
        /// Indented checkbox that turns a single speech part on or off.
        /// </summary>
        XCheckboxView SpeechPartCheckbox(string text, XObject model, string propertyName)
        {
            var checkbox = new XCheckboxView(text, text);
            checkbox.Margins = new XThickness(12, 3, 0, 0);
            checkbox.BindToSource(nameof(XCheckboxView.Checked), model, propertyName);
            return checkbox;
        }

        XTextView SpeechPartLabel(string text)
        {
            var label = Theme2.Text(text);
            label.Margins = new XThickness(15, 3, 0, 0);

            return label;
        }


        /// <summary>
        /// Single-line, bordered editor bound to the given text property. Its left margin indents
        /// it under the part's heading.
        /// </summary>
        XTextEditView EditBox(XObject model, string propertyName)
        {
            var tvEdit = new XTextEditView();
            tvEdit.WidthFillParent = true;
            tvEdit.SingleLine = true;
            tvEdit.Margins = new XThickness(18, 0, 0, 12);
            tvEdit.BackColor = Color.White;
            tvEdit.PaddingAll = 3;
            tvEdit.BordersAll = 1;
            tvEdit.BindToSource(nameof(XTextEditView.Text), model, propertyName);

            return tvEdit;
        }

        /// <summary>
        /// Compact button that shows only a start icon and runs clickAction on each click.
        /// </summary>
        XCustomButton NewTestButton(Action clickAction)
        {
            var btnTest = new XCustomButton("");
            btnTest.FontSize *= 0.8f;
            btnTest.FillParent = false;
            btnTest.Margins = new XThickness(0, 3, 0, 0);
            btnTest.Padding = new XThickness(12, 3, 12, 4);
            btnTest.ImageDrawMethod = XIconDrawMethods.DrawIconStart;
            btnTest.ImageAlignment = XContentAlignment.MiddleLeft;
            // The icon is two thirds of the font's pixel size, using integer division. Example: 20
            // pixels gives 40 / 3 = 13, so the icon is 13 by 13.
            int imageSize = btnTest.FontSizePixels * 2 / 3;
            btnTest.ImageSize = new Size(imageSize, imageSize);
            btnTest.Click += (s, e) => clickAction.Invoke();
            return btnTest;
        }

        /// <summary>
        /// Left-aligned label with a left margin of 24, the same indent as the seconds spinners.
        /// </summary>
        XTextView Label(string text)
        {
            var label = new XTextView(text);
            label.TextAlign = XContentAlignment.MiddleLeft;
            label.Margins = label.Margins.WithLeftSetTo(24);
            return label;
        }

        // --- Call the Clock ---
        void AddCallTheClockSection()
        {
            XTableLayoutView tl;
            _callTheClockExpandableView = NewExpandablePanelView("Call the Clock", out tl);
            _callTheClockExpandableView.BindToSource(nameof(XExpandablePanelView.Expanded), BlindsModel, nameof(BlindsModel.CallTheClockSectionExpanded));

            AddCallTheClockTimeSetting(tl);

            tl.Add(Theme2.Divider());

            AddCallTheClockSoundSettings(tl);

            _pageLayout.Add(_callTheClockExpandableView);
        }

        /// <summary>
        /// Works like AddEarlyWarningTimeSetting, but uses _callTheClockSecondsValues and binds to
        /// the call-the-clock model's TimeAllowedSeconds. It has no feature binding.
        /// </summary>
        void AddCallTheClockTimeSetting(XLayoutView parentPanel)
        {
            var nudSeconds = new XNumericUpDownInt();
            nudSeconds.Margins = nudSeconds.Margins.WithLeftSetTo(24);
            nudSeconds.ValueMinimumContentWidth = XPlatform.MeasureText(Font, "1234", MeasureTextFlags.NoPadding | MeasureTextFlags.SingleLine).Width;
            nudSeconds.MinValue = _callTheClockSecondsValues[0];
            nudSeconds.MaxValue = _callTheClockSecondsValues[_callTheClockSecondsValues.Length - 1];
            nudSeconds.Value = 30;
            nudSeconds.ValueList = _callTheClockSecondsValues;
            nudSeconds.BindToSource(nameof(XNumericUpDownInt.Value), _callTheClockModel, nameof(XCallTheClockModel.TimeAllowedSeconds));

            var panelTable = NewPanelTable();
            panelTable.DefaultCellAlignment = XContentAlignment.MiddleLeft;
            panelTable.SetCellView(0, 0, Label("Time allowed:\n(seconds)"));
            panelTable.SetCellView(0, 1, nudSeconds);
            panelTable.SetColumnWidths(-1f, -2f);

            parentPanel.Add(panelTable);
        }

        /// <summary>
        /// Allowed times in seconds, from 10 to 300. The first and last entries become MinValue and
        /// MaxValue, so the array must stay sorted ascending and non-empty.
        /// </summary>
        readonly int[] _callTheClockSecondsValues = { 10, 15, 20, 30, 45, 60, 90, 120, 180, 240, 300 };

        void AddCallTheClockSoundSettings(XLayoutView parentPanel)
        {
            // No feature property is passed, so these sound controls are never disabled by a
            // feature binding.
            AddSoundSettings(parentPanel, _callTheClockModel, nameof(XCallTheClockModel.TimesUpAlarmEnabled), nameof(XCallTheClockModel.TimesUpAlarmSoundName),
                nameof(XCallTheClockModel.TimesUpMaxAlarmLength), BlindsModel.SoundCallTheClockTimesUpSoundOnly);
        }

        // --- Notifications ---

        void AddNotificationsSection()
        {
            // The panel is held only in a local variable, not a field, so UpdateAlarmState never
            // touches it; the binding below sets its summary instead.
            XTableLayoutView ntl;
            var ned = NewExpandablePanelView("Blinds Notification", out ntl, AppSubscriptionLevel.NoAds);
            ned.BindToSource(nameof(XExpandablePanelView.Expanded), BlindsModel, nameof(BlindsModel.NotificationsSectionExpanded));

            string notificationsEnabledText, notificationsEnabledDesc;
            // Android and debug builds show the lock-screen wording with a description; other
            // platforms show the taskbar wording without one.
            if (XPlatform.IsAndroid || XLog.IsDebug)
            {
                notificationsEnabledText = "Show Blinds Notification on Lock Screen";
                notificationsEnabledDesc = "Ensures alarms remain active when the screen is off and allows you to quickly check the current blinds and remaining time without unlocking your device.";
            }
            else
            {
                notificationsEnabledText = "Show Blinds Notification icon on the Taskbar";
                notificationsEnabledDesc = null;
            }

            var cbEnabled = Theme2.CheckboxHeading(notificationsEnabledText, BlindsModel, nameof(BlindsModel.NotificationsEnabled));
            ntl.Add(cbEnabled);
            if (notificationsEnabledDesc != null)
            {
                var enabledDesc = Theme2.Text(notificationsEnabledDesc);
                enabledDesc.Margins = new XThickness(36, 0, 18, 0);
                ntl.Add(enabledDesc);
            }
            ntl.Add(Theme2.EndOfPageBorder(12));

            // All content in this section is enabled or disabled by the user's notifications
            // feature.
            ntl.BindToSource(nameof(XExpandablePanelView.Enabled), ControlsViewModel, nameof(XPagesViewModel.UserHasFeatureNotifications));
            Bind(BlindsModel, nameof(BlindsModel.NotificationsEnabled), () =>
            {
                // The summary reads "Enabled" when notifications are on and is left empty
                // otherwise, not "Off" as on the alarm panels.
                ned.SummaryText = BlindsModel.NotificationsEnabled ? "Enabled" : "";
            }, true);

            _pageLayout.Add(ned);

        }

        /// <summary>
        /// True only while a vibrate model binding is moving the radio group's checked button. Both
        /// vibrate sections share this one flag.
        /// </summary>
        bool _loading;
    }
}

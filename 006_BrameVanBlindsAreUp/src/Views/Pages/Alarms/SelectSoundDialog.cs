/*
 * Builds one scrolling dialog of sound names in the constructor, grouped under headings into a
 * single radio-button group, and reuses it for every ShowSoundsListDialog call. Each call points
 * the dialog at a caller's XObject plus the names of its enabled and sound-name properties.
 * Checking a button writes the chosen name into that model, sets the enabled property to true and
 * runs the caller's test callback. Imported sounds sit in their own table, which is rebuilt from
 * XResources.GetImportedSounds after an import or removal, and OnImportedSoundsChanged is raised
 * afterwards. _soundsDialogLoading silences the check handler while the code itself changes the
 * checked button.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Resources;
using BrameVan.BlindsAreUp.Views.Main;
using XLib;
using XLib.Drawing;
using XLib.IO;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Alarms
{
    public class SelectSoundDialog
    {
        private readonly XBlindsModel _blindsModel;
        private readonly XDialogBox _soundsDialog;
        private readonly XTableLayoutView _importedSoundsLayout;
        /// <summary>
        /// While true, _soundsDialogGroup_CheckedViewChanged returns without writing to the model
        /// or playing a sound.
        /// </summary>
        private bool _soundsDialogLoading;

        private XRadioButtonGroup _soundsDialogGroup;
        private XObject _soundsDialogModel;
        private string _soundsDialogPropertyAlarmEnabled;
        private string _soundsDialogPropertyAlarmName;
        private string _soundsDialogDefaultAlarmName;
        private Action _soundsDialogOnTestAlarmSound;

        public event Action OnImportedSoundsChanged;

        public SelectSoundDialog(XBlindsModel a)
        {
            _blindsModel = a;
            _soundsDialog = new XDialogBox();
            _importedSoundsLayout = new XTableLayoutView { WidthFillParent = true };
            InitSoundsDialog();
        }

        /// <summary>
        /// Rebinds the shared dialog to this caller's model and callback. UpdateImportedSounds then
        /// refreshes the imported list and checks the model's current sound. The same XDialogBox
        /// instance is returned on every call.
        /// </summary>
        public XDialogBox ShowSoundsListDialog(
            XObject model,
            string propertyAlarmEnabled,
            string propertyAlarmName,
            string defaultAlarmName,
            Action onTestAlarmSound)
        {
            _soundsDialogLoading = true;
            _soundsDialogModel = model;
            _soundsDialogPropertyAlarmEnabled = propertyAlarmEnabled;
            _soundsDialogPropertyAlarmName = propertyAlarmName;
            _soundsDialogDefaultAlarmName = defaultAlarmName;
            _soundsDialogOnTestAlarmSound = onTestAlarmSound;
            _soundsDialogLoading = false;

            UpdateImportedSounds();
            _soundsDialog.Show();
            return _soundsDialog;
        }

        /// <summary>
        /// A non-null name is first written to the model. The stored name is then formatted for
        /// display and looked up in the group. The group is cleared to -1 before the found index is
        /// applied, with the loading flag up so neither change reaches the handler.
        /// </summary>
        private void SelectCurrentSound(string name = null)
        {
            _soundsDialogLoading = true;
            if (name != null)
                _soundsDialogModel.SetProperty(_soundsDialogPropertyAlarmName, name);

            string alarmName = _soundsDialogModel.StringProperty(_soundsDialogPropertyAlarmName, "");
            int checkedIndex = _soundsDialogGroup.IndexOf(XResources.FormatSoundNameForDisplay(alarmName));

            _soundsDialogGroup.CheckedIndex = -1;
            _soundsDialogGroup.CheckedIndex = checkedIndex;

            _soundsDialogLoading = false;
        }

        /// <summary>
        /// Sections are added in this order: built-in sounds, imported sounds, alarm sounds,
        /// notification sounds (called system sounds on Windows) and ringtones. The imported table
        /// is still empty at this point; its buttons join the group in UpdateImportedSounds.
        /// </summary>
        private void InitSoundsDialog()
        {
            var mainStackView = new XLinearLayoutView { VerticalScrolling = true };

            _soundsDialogGroup = new XRadioButtonGroup();
            _soundsDialogGroup.CheckedViewChanged += (s, e) => _soundsDialogGroup_CheckedViewChanged(s);

            AddSoundNames(mainStackView, "Blinds Are Up! Media Sounds", _blindsModel.AlarmOps.InternalAlarmSoundDisplayNames.ToList());
            AddImportSoundSection(mainStackView);
            AddSoundNames(mainStackView, "Alarm Sounds", XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Alarm, true));
            AddSoundNames(mainStackView, XPlatform.IsWindows ? "System Sounds" : "Notification Sounds", XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Notification, false));
            AddSoundNames(mainStackView, "Ringtones", XPlatform.Native.GetSystemSoundNames(XSystemSoundType.Ringtone, false));

            _soundsDialogGroup.AddRadioButtonsFrom(mainStackView);
            _soundsDialog.Caption = "Select Sound";
            _soundsDialog.DialogView = mainStackView;
        }

        /// <summary>
        /// Null or empty lists add no section. The first section added gets a plain heading and
        /// later ones get a divider heading.
        /// </summary>
        private void AddSoundNames(XLinearLayoutView mainStackView, string headingText, System.Collections.Generic.List<string> soundNames)
        {
            if (soundNames == null || soundNames.Count == 0)
                return;

            if (mainStackView.ChildViewCount == 0)
                mainStackView.Add(Theme2.Heading(headingText));
            else
                mainStackView.Add(Theme2.HeadingDivider(headingText));

            foreach (string name in soundNames)
                AddSound(mainStackView, name);
        }

        private void AddImportSoundSection(XLinearLayoutView mainStackView)
        {
            mainStackView.Add(Theme2.HeadingDivider("Imported Sounds"));
            mainStackView.Add(_importedSoundsLayout);

            var btnImport = new XCustomButton("Import Sound", OnImportButtonClicked);
            var gridImport = new XTableLayoutView { WidthFillParent = true };
            gridImport.SetCellView(0, 0, btnImport, XContentAlignment.MiddleCenter);
            mainStackView.Add(gridImport);
        }

        /// <summary>
        /// The last import folder is read from app settings, and a null pick means the user
        /// cancelled. Failing to store the new folder is only logged. The copy runs behind a
        /// progress dialog held for at least an extra second. A copy error is shown to the user,
        /// but the list is still refreshed afterwards. Any other failure is logged by the outer
        /// catch.
        /// </summary>
        private async void OnImportButtonClicked()
        {
            try
            {
                string startingPath = XPlatform.AppSettings(true).GetString("Sounds.ImportPath", null);
                XFileData fileData = await XPlatform.Native.PickAudioFile(startingPath);
                if (fileData == null)
                    return;

                try
                {
                    string directoryName = Path.GetDirectoryName(fileData.FilePath);
                    if (startingPath != directoryName)
                        XPlatform.AppSettings(true).SetString("Sounds.ImportPath", directoryName);
                }
                catch (Exception e)
                {
                    XLog.Error(e);
                }

                string soundName = fileData.FileName;
                // An existing file with the same name is replaced only after the user confirms
                // with Yes.
                string saveToFilename = XResources.ImportedSoundsFullPathAndFilename(soundName);

                // Show confirmation if already exists.
                if (File.Exists(saveToFilename))
                {
                    if (!await XMessageBox.ShowMessageAsync($"{soundName} already exists.\n\nReplace sound?", "Import Sound", XMessageBoxButtons.YesNo))
                        return;
                }

                using (new XProgressDialogBox("Import Sound", "Importing...", true))
                {
                    try
                    {
                        // Save the file.
                        await fileData.CopyToAsync(saveToFilename);

                        await Task.Delay(1000);
                    }
                    catch (Exception e)
                    {
                        XLog.Error(e);
                        await XMessageBox.ShowErrorMessageAsync(e);
                    }
                }

                UpdateImportedSounds();
                // The raw file name is written to the model and checked in the list, then the test
                // callback plays it.
                SelectCurrentSound(soundName);
                _soundsDialogOnTestAlarmSound();

                OnImportedSoundsChanged?.Invoke();
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
        }

        /// <summary>
        /// Plain entries set no "SoundName" property, so the check handler falls back to the button
        /// text for them.
        /// </summary>
        private void AddSound(XLinearLayoutView stackView, string name)
        {
            var radioButton = Theme2.RadioButton(name);
            radioButton.WidthFillParent = true;
            stackView.Add(radioButton);
        }

        /// <summary>
        /// Old imported buttons are removed from the group before the table is cleared, so the
        /// group holds no stale buttons. Names are sorted, and an empty list shows placeholder text
        /// instead. The flag is lowered before SelectCurrentSound, which raises it again around its
        /// own changes.
        /// </summary>
        private void UpdateImportedSounds()
        {
            _soundsDialogLoading = true;

            if (_importedSoundsLayout.ChildViewCount > 0)
                _soundsDialogGroup.RemoveRadioButtonsFrom(_importedSoundsLayout);

            _importedSoundsLayout.SuspendLayout();
            _importedSoundsLayout.Clear();

            var sounds = XResources.GetImportedSounds();
            if (sounds.Count == 0)
            {
                _importedSoundsLayout.Add(Theme2.Text("(No imported sounds)"));
            }
            else
            {
                sounds.Sort();
                foreach (var sound in sounds)
                {
                    AddImportedSound(sound);
                }
            }

            _soundsDialogGroup.AddRadioButtonsFrom(_importedSoundsLayout);

            _importedSoundsLayout.ResumeLayout();

            _soundsDialogLoading = false;

            SelectCurrentSound();
        }

        /// <summary>
        /// Each sound is appended at the next free row. The radio button shows the formatted name
        /// but stores the raw name under "SoundName", and so does the delete button. The column
        /// widths are reset on every append.
        /// </summary>
        private void AddImportedSound(string name)
        {
            var btnSelect = Theme2.RadioButton(XResources.FormatSoundNameForDisplay(name));
            btnSelect["SoundName"] = name;
            btnSelect.WidthFillParent = true;

            var btnDelete = new XCustomButton(" X ");
            btnDelete.ForeColor = System.Drawing.Color.DarkRed;
            btnDelete.Margins = new XThickness(9, 0);
            btnDelete.PaddingAll = 3;
            btnDelete["SoundName"] = name;
            btnDelete.Click += BtnDelete_Click;

            int row = _importedSoundsLayout.RowCount;
            _importedSoundsLayout.SetCellView(row, 0, btnSelect);
            _importedSoundsLayout.SetCellView(row, 1, btnDelete, XContentAlignment.MiddleCenter);

            _importedSoundsLayout.SetColumnWidths(new[] { -2f, -1f });
        }

        /// <summary>
        /// The sound to remove is read from the clicked button's "SoundName".
        /// </summary>
        private void BtnDelete_Click(object sender, XViewUIEventArgs e)
        {
            OnDeleteImportedSound(((XObject)sender).StringProperty("SoundName", ""));
        }

        // Note: _soundsDialogLoading is not set to true, so that selecting the next sound works.
        private async void OnDeleteImportedSound(string soundName)
        {
            // Asks for confirmation before removing. A delete error is shown, but the list is
            // refreshed anyway. If the model held the removed sound, it is reset to the caller's
            // default name before the rebuild, so SelectCurrentSound checks the default.
            if (!await XMessageBox.ShowMessageAsync($"Remove '{soundName}'?", "Remove Sound", XMessageBoxButtons.YesNo))
                return;

            try
            {
                string filename = XResources.ImportedSoundsFullPathAndFilename(soundName);
                using (new XProgressDialogBox("Remove Sound", "Removing...", true))
                {
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception e)
                    {
                        XLog.Error(e.Message);
                        await XMessageBox.ShowErrorMessageAsync(e);
                    }

                    await Task.Delay(1000);
                }

                // If the current sound has been deleted, change it to the default.
                if (_soundsDialogModel.StringProperty(_soundsDialogPropertyAlarmName, "") == soundName)
                    _soundsDialogModel.SetProperty(_soundsDialogPropertyAlarmName, _soundsDialogDefaultAlarmName);

                // Update the sound radio buttons.
                UpdateImportedSounds();

                OnImportedSoundsChanged?.Invoke();
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
        }

        /// <summary>
        /// Ignored while loading or while the blinds model restores state. Any playing system sound
        /// is stopped first. Imported buttons supply their raw file name through "SoundName" and
        /// others their text. The name is stored, the alarm is enabled, and the test callback plays
        /// the new choice.
        /// </summary>
        private void _soundsDialogGroup_CheckedViewChanged(object a)
        {
            if (_soundsDialogLoading || _blindsModel.RestoringState)
                return;

            string name;
            XPlatform.Native.StopSystemSound();

            var radioButtonGroup = a as XRadioButtonGroup;
            if (!XLog.AssertNotNull(radioButtonGroup, nameof(radioButtonGroup), nameof(_soundsDialogGroup_CheckedViewChanged)))
                return;

            int checkedIndex = radioButtonGroup.CheckedIndex;
            var radioButton = radioButtonGroup.GetRadioButtonViewAt(checkedIndex);
            if (radioButton == null)
                return;

            name = radioButton.StringProperty("SoundName", "");
            if (string.IsNullOrEmpty(name))
                name = radioButton.Text;

            _soundsDialogModel.SetProperty(_soundsDialogPropertyAlarmName, name);
            radioButton.Checked = true;

            _soundsDialogModel.SetProperty(_soundsDialogPropertyAlarmEnabled, true);

            _soundsDialogOnTestAlarmSound();
        }

    }
}

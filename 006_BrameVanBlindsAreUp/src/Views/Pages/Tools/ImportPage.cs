/*
 * Lets the user pick a CSV schedule file and copy chosen parts of its settings into BlindsModel.
 * DoSelectFile reads the file into SelectedSchedule and its error text. Setting SelectedSchedule
 * runs OnSelectedScheduleChanged, which updates the status text, the selection list and the button
 * flags. Changes to the schedule and to the selection model both feed UpdateImportButtonState, and
 * DoImport applies the selection through ScheduleOps.LoadSettings. The handlers rely on the text
 * views, selection view and selection model that OnFirstAppearanceBackgroundThread creates.
 */
using System;
using System.Drawing;
using System.IO;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.SaveLoad;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;
using XLib;
using XLib.Drawing;
using XLib.IO;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    public partial class ImportPage : XPageBaseView
    {
        /// <summary>
        /// Backed by the base class's Get/Set store with null as its starting value; the
        /// constructor's Bind ties changes of it to OnSelectedScheduleChanged.
        /// </summary>
        private XBlindSchedule SelectedSchedule
        {
            get { return Get<XBlindSchedule>(null, nameof(SelectedSchedule)); }
            set { Set(value, nameof(SelectedSchedule)); }
        }

        /// <summary>
        /// This flag and the two below are set-only binding sources: this one drives the selection
        /// view's Visible, and the others drive the Enabled state of the Import and All/None
        /// buttons.
        /// </summary>
        private bool ShowSelectionSection
        {
            set { Set(value, nameof(ShowSelectionSection)); }
        }

        private bool EnableImportButton
        {
            set { Set(value, nameof(EnableImportButton)); }
        }

        private bool EnableAllNoneButtons
        {
            set { Set(value, nameof(EnableAllNoneButtons)); }
        }

        //
        // Constructor
        //

        public ImportPage(XPagesViewModel controlsViewModel)
            : base("ImportPage", controlsViewModel)
        {
            Title = "Import Settings";

            _pageLayout = new XLinearLayoutView();
            _pageLayout.VerticalScrolling = true;

            ContentView = _pageLayout;

            //
            // Event Handlers
            //
            Bind(nameof(SelectedSchedule), OnSelectedScheduleChanged);
        }

        protected override void InitButtonBarButtons()
        {
            //
            // Layout buttons:
            //
            //	Select File   *   Import   All   None
            //

            var btnSelectFile = ButtonBar.AddButton("Select File", DoSelectFile);

            ButtonBar.AddEmptyNarrowSpace();

            var btnImport = ButtonBar.AddButton("Import", DoImport);

            // The lambdas read _importSelectionModel when clicked, not when the bar is built, so
            // the model only has to exist by then; EnableAllNoneButtons stays false until a
            // schedule is selected.
            var btnSelectAll = ButtonBar.AddSmallImageButton("", "SelectAll.png", () => _importSelectionModel.SelectAll());
            var btnSelectNone = ButtonBar.AddSmallImageButton("", "SelectNone.png", () => _importSelectionModel.SelectNone());

            btnSelectFile.Padding = btnSelectFile.Padding.WithLeftSetTo(0).WithRightSetTo(0);

            ButtonBar.SetCellAlignment(btnSelectAll, XContentAlignment.MiddleRight);
            ButtonBar.SetCellAlignment(btnSelectNone, XContentAlignment.MiddleLeft);


            //
            // Bindings
            //
            btnImport.BindToSource(nameof(btnImport.Enabled), this, nameof(EnableImportButton));
            btnSelectAll.BindToSource(nameof(btnSelectAll.Enabled), this, nameof(EnableAllNoneButtons));
            btnSelectNone.BindToSource(nameof(btnSelectNone.Enabled), this, nameof(EnableAllNoneButtons));
        }

        protected override void OnFirstAppearanceBackgroundThread()
        {
            _importSelectionModel = new SettingsSelectionImport(BlindsModel);
            // Every PropertyChanged of the selection model re-evaluates the Import button.
            _importSelectionModel.PropertyChanged += (s, e) => UpdateImportButtonState();

            // Order matters: AddSelectionSection ends by calling OnSelectedScheduleChanged, which
            // writes _txtImportStatus, so the status section must be built first.
            AddSection(_pageLayout, AddStatusSection);
            AddSection(_pageLayout, AddSelectionSection);

            AddEndOfPage(_pageLayout);
        }

        private void AddStatusSection()
        {
            _txtImportStatus = Theme2.Text(null);
            _txtFileErrors = Theme2.Text(null);

            _txtFileErrors.ForeColor = Color.Firebrick;

            SetFileSelectionError(null);

            _pageLayout.Add(Theme2.Heading("Import Status"));
            _pageLayout.Add(_txtImportStatus);
            _pageLayout.Add(_txtFileErrors);
        }

        private void AddSelectionSection()
        {
            _selectionView = new TourneySectionListView(_importSelectionModel);
            _selectionView.Borders = _selectionView.Borders.WithTopSetTo(1);
            _selectionView.BorderColor = Color.Black;

            // Set before binding so the list starts hidden.
            ShowSelectionSection = false;
            _selectionView.BindToSource("Visible", this, nameof(ShowSelectionSection));

            _pageLayout.Add(_selectionView);

            // Brings the status text, list visibility and button flags in line with the current
            // SelectedSchedule.
            OnSelectedScheduleChanged();
        }

        //
        // Read Schedule File
        //

        private async void DoSelectFile()
        {
            // When the storage request returns false the method stops; it receives DoSelectFile
            // itself as its argument.
            if (!RequestReadExternalStorage(DoSelectFile))
                return;

            try
            {
                // Clearing first means a cancelled or failed pick leaves the page in its 'Use
                // Select File' state with no stale error.
                SelectedSchedule = null;
                SetFileSelectionError(null);

                //
                // Pick .csv File
                //

                var startingPath = XPlatform.AppSettings().GetString("Import.StartingPath");
                var fileData = await XPlatform.Native.PickCsvFile(startingPath);

                // A null result ends here with the schedule already cleared.
                if (fileData == null)
                    return;

                //
                // Read Schedule File
                //

                var scheduleResult = await ImportExportOps.ReadSchedule(fileData);

                // The schedule is set before the error so SetFileSelectionError can name the file,
                // e.g. "Error(s) reading 'x.csv':" rather than the plain "Error:" form.
                SelectedSchedule = scheduleResult.Item1;
                SetFileSelectionError(scheduleResult.Item2);

                //
                // Update Starting Path
                //

                try
                {
                    // This inner try keeps a failure storing the folder from reaching the outer
                    // catch, which would discard the schedule just read.
                    var importFolder = Path.GetDirectoryName(fileData.FilePath);
                    // Writes the setting only when the folder differs from the stored one.
                    if (startingPath != importFolder)
                        XPlatform.AppSettings().SetString("Import.StartingPath", importFolder);
                }
                catch (Exception ex)
                {
                    XLog.Error(ex);
                }
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                // With the schedule cleared, the message takes the plain "Error:" form.
                SelectedSchedule = null;
                SetFileSelectionError(ex.Message);
            }
        }

        private void SetFileSelectionError(string errors)
        {
            // Null, empty or whitespace-only text hides the error line; otherwise the trimmed text
            // is shown under a heading that names the file when a schedule is selected.
            if (string.IsNullOrWhiteSpace(errors))
            {
                _txtFileErrors.Text = "";
                _txtFileErrors.Visible = false;
            }
            else
            {
                if (SelectedSchedule != null)
                    _txtFileErrors.Text = $"Error(s) reading '{SelectedSchedule.getFileName()}':\n{errors.Trim()}";
                else
                    _txtFileErrors.Text = $"Error:\n{errors.Trim()}";
                _txtFileErrors.Visible = true;
            }
        }

        private void OnSelectedScheduleChanged()
        {
            var schedule = SelectedSchedule;

            if (schedule == null)
            {
                _txtImportStatus.Text = "Use 'Select File' to start.";
                ShowSelectionSection = false;
                EnableAllNoneButtons = false;
            }
            else
            {
                _txtImportStatus.Text = $"Selected file: {schedule.getFileName()}";
                // The list is filled with the schedule before being made visible.
                _selectionView.ShowSchedule(schedule);
                ShowSelectionSection = true;
                EnableAllNoneButtons = true;
            }

            // Runs on both branches because the Import state depends on the schedule as well as on
            // the selection.
            UpdateImportButtonState();
        }

        private void UpdateImportButtonState()
        {
            var schedule = SelectedSchedule;
            // Import is enabled only while the selection model reports something selected for this
            // schedule, which may be null.
            EnableImportButton = _importSelectionModel.IsAnySelected(schedule);
        }

        //
        // Load Settings from Schedule
        //

        private void DoImport()
        {
            // Failures from LoadSettings are logged and shown in an Error box instead of
            // propagating from the button handler.
            try
            {
                ScheduleOps.LoadSettings(SelectedSchedule, BlindsModel, _importSelectionModel);

                XMessageBox.ShowMessage("Selected settings have been imported.", "Import");
            }
            catch (Exception ex)
            {
                XLog.Error(ex);
                XMessageBox.ShowMessage(ex.Message, "Error");
            }
        }
    }
}

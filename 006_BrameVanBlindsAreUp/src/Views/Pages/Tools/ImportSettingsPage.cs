/*
 * Imports chosen parts of a saved tournament settings file into the current blinds model. Select
 * File reads a CSV into an XBlindSchedule, and the binding on SelectedSchedule runs
 * OnSelectedScheduleChanged, which updates the status text, shows the section list and enables the
 * All/None buttons. The selection model is created on first appearance and raises PropertyChanged
 * as the user changes sections, which re-evaluates whether Import is enabled. Import then copies
 * only the chosen sections from the schedule into the model. Read errors appear in red below the
 * status, naming the file when part of it could still be read.
 */
namespace BrameVan.BlindsAreUp.Views.Pages.Tools
{
    using System;
    using System.Drawing;
    using BrameVan.BlindsAreUp.Models;
    using BrameVan.BlindsAreUp.Models.SaveLoad;
    using BrameVan.BlindsAreUp.ViewModels;
    using BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.SaveLoad;
    using XLib;
    using XLib.Drawing;
    using XLib.Views;

    public class ImportSettingsPage : XPageBaseView
    {
        #region View Model Properties

        /// <summary>
        /// Bindable page properties stored through the base Get/Set; the button Enabled states and
        /// the list's visibility are bound to them instead of being set by hand.
        /// </summary>
        private XBlindSchedule SelectedSchedule
        {
            get => Get<XBlindSchedule>();
            set => Set(value);
        }
        private bool ShowSelectionSection
        {
            get => GetBool();
            set => Set(value);
        }
        private bool EnableImportButton
        {
            get => GetBool();
            set => Set(value);
        }
        private bool EnableAllNoneButtons
        {
            get => GetBool();
            set => Set(value);
        }
        #endregion

        private XLinearLayoutView _pageLayout;
        private XTextView _txtImportStatus;
        private XTextView _txtFileErrors;
        private SettingsSelectionImport _importSelectionModel;
        private TourneySectionListView _selectionView;
        public ImportSettingsPage(XPageViewType pageType, XPagesViewModel pageModel) : base(pageType, pageModel)
        {
            this.Title = "Import Settings";
            this._pageLayout = new XLinearLayoutView();
            this._pageLayout.VerticalScrolling = true;
            this.ContentView = this._pageLayout;
            
            // Every assignment to SelectedSchedule, including resetting it to null, refreshes the
            // status text, the section list and the button states.
            this.Bind(nameof(this.SelectedSchedule), this.OnSelectedScheduleChanged);
        }
        protected override void InitButtonBarButtons()
        {
            var btnSelectFile = this.ButtonBar.AddButton("Select File", this.DoSelectFile, 1);
            this.ButtonBar.AddEmptyNarrowSpace();
            var btnImport = this.ButtonBar.AddButton("Import", this.DoImport, 1);
            // These lambdas read _importSelectionModel only when clicked, so they rely on
            // OnFirstAppearanceBackgroundThread having created it; they are enabled only while a
            // schedule is selected, through EnableAllNoneButtons.
            var btnSelectAll = this.ButtonBar.AddSmallImageButton("", "SelectAll.png", () => this._importSelectionModel.SelectAll(), 1);
            var btnSelectNone = this.ButtonBar.AddSmallImageButton("", "SelectNone.png", () => this._importSelectionModel.SelectNone(), 1);
            
            btnSelectFile.Padding = btnSelectFile.Padding.WithLeftSetTo(0).WithRightSetTo(0);
            this.ButtonBar.SetCellAlignment(btnSelectAll, XContentAlignment.MiddleRight);
            this.ButtonBar.SetCellAlignment(btnSelectNone, XContentAlignment.MiddleLeft);

            btnImport.BindToSource("Enabled", this, nameof(this.EnableImportButton));
            btnSelectAll.BindToSource("Enabled", this, nameof(this.EnableAllNoneButtons));
            btnSelectNone.BindToSource("Enabled", this, nameof(this.EnableAllNoneButtons));

        }
        protected override void OnFirstAppearanceBackgroundThread()
        {
            this._importSelectionModel = new SettingsSelectionImport(this.BlindsModel);
            // Each property change on the selection model, such as ticking a section, recomputes
            // whether Import is enabled.
            this._importSelectionModel.PropertyChanged += (s, e) => this.UpdateImportButtonState();
            // The status section must be added before the selection section, because
            // AddSelectionSection ends by calling OnSelectedScheduleChanged, which writes to
            // _txtImportStatus.
            this.AddSection(this._pageLayout, this.AddStatusSection);
            this.AddSection(this._pageLayout, this.AddSelectionSection);
            this.AddEndOfPage(this._pageLayout);
        }
        private void AddStatusSection()
        {
            this._txtImportStatus = Theme2.Text(null);
            this._txtFileErrors = Theme2.Text(null);
            this._txtFileErrors.ForeColor = Color.Firebrick;
            this.SetFileSelectionError(null);
   
            this._pageLayout.Add(Theme2.Heading("Import Status"));
            this._pageLayout.Add(this._txtImportStatus);
            this._pageLayout.Add(this._txtFileErrors);
        }
        private void AddSelectionSection()
        {
            this._selectionView = new TourneySectionListView(this._importSelectionModel);
            this._selectionView.Borders = this._selectionView.Borders.WithTopSetTo(1);
            this._selectionView.BorderColor = Color.Black;

            // The list starts hidden, and from here on its visibility follows ShowSelectionSection
            // through the binding.
            this.ShowSelectionSection = false;
            this._selectionView.BindToSource("Visible", this, nameof(this.ShowSelectionSection));

            this._pageLayout.Add(this._selectionView);

            // Brings the status text, list and buttons into line with whatever schedule is
            // selected when the section is built.
            this.OnSelectedScheduleChanged();
        }

        private async void DoSelectFile()
        {
            try
            {
                // Clearing first means that a cancelled pick, or a read that throws, leaves no
                // schedule selected and no old error shown.
                this.SelectedSchedule = null;
                this.SetFileSelectionError(null);

                var startingPath = XPlatform.AppSettings().GetString("Import.StartingPath");
                var fileData = await XPlatform.Native.PickCsvFile(startingPath);
                if (fileData != null)
                {
                    var result = await ImportExportOps.ReadSchedule(fileData);
                    // The schedule is assigned before the error text, so when ReadSchedule returns
                    // both a schedule and errors the message can name the file.
                    this.SelectedSchedule = result.Item1;
                    this.SetFileSelectionError(result.Item2);

                    try
                    {
                        var path = System.IO.Path.GetDirectoryName(fileData.FilePath);
                        if (startingPath != path)
                        {
                            XPlatform.AppSettings().SetString("Import.StartingPath", path);
                        }
                    }
                    catch (Exception e) { XLog.Error(e); }
                    return;
                }
            }
            catch (Exception e)
            {
                // Any failure while reading leaves no schedule selected and shows the exception
                // message as the file error.
                XLog.Error(e);
                this.SelectedSchedule = null;
                this.SetFileSelectionError(e.Message);
            }

            
        }
        private void SetFileSelectionError(string errorMessage)
        {
            // Null, empty or whitespace-only messages hide the error text instead of showing an
            // empty box.
            if(string.IsNullOrWhiteSpace(errorMessage))
            {
                this._txtFileErrors.Text = "";
                this._txtFileErrors.Visible = false;
                return;
            }
            
            // With a schedule present the file was read despite errors, so the message names it,
            // as in "Error(s) reading 'x.csv':" followed by the errors; without one only a plain
            // "Error:" heading is used.
            if (this.SelectedSchedule != null)
            {
                this._txtFileErrors.Text = "Error(s) reading '" + this.SelectedSchedule.getFileName() + "':\n" + errorMessage.Trim();
                this._txtFileErrors.Visible = true;
            }
            else
            {
                this._txtFileErrors.Text = "Error:\n" + errorMessage.Trim();
                this._txtFileErrors.Visible = true;
            }
        }
        private void OnSelectedScheduleChanged()
        {
            var schedule = this.SelectedSchedule;
            if (schedule == null)
            {
                this._txtImportStatus.Text = "Use 'Select File' to start.";
                this.ShowSelectionSection = false;
                this.EnableAllNoneButtons = false;
            }
            else
            {
                this._txtImportStatus.Text = "Selected file: " + schedule.getFileName();
                this._selectionView.ShowSchedule(schedule);
                this.ShowSelectionSection = true;
                this.EnableAllNoneButtons = true;
            }
            this.UpdateImportButtonState();
        }
        /// <summary>
        /// Import's enabled state is whatever IsAnySelected returns for the current schedule,
        /// recomputed on each schedule change and each selection change.
        /// </summary>
        private void UpdateImportButtonState()
        {
            var schedule = this.SelectedSchedule;
            this.EnableImportButton = this._importSelectionModel.IsAnySelected(schedule);
        }
        private void DoImport()
        {
            try
            {
                // Copies the sections marked in the selection model from the selected schedule
                // into the blinds model; any exception is logged and shown in an error box instead
                // of being rethrown.
                ScheduleOps.LoadSettings(this.SelectedSchedule, this.BlindsModel, this._importSelectionModel);
                XMessageBox.ShowMessage("Selected settings have been imported.", "Import");
            }
            catch (Exception e)
            {
                XLog.Error(e);
                XMessageBox.ShowMessage(e.Message, "Error");
            }
        }
    }
}

/*
 * Builds and runs a dialog that picks the game results to add to a league season from one of three
 * sources: a saved game history file, an imported game, or a blank game. The constructor builds
 * the whole view tree once, and the same instance can be shown again through ShowDialog. While the
 * dialog is open, a radio group swaps the content cell and sets the matching Add* flag. After an
 * OK result, ShowDialog reads that flag and fills SelectedGameData from the chosen source. Callers
 * read the flags and SelectedGameData after ShowDialog returns true.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.GameHistory.Views;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.League.Views.Parts;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.League.Views.Dialogs
{
    public class AddGameResultsDialog
    {
        private readonly XPagesViewModel _pagesViewModel;
        /// <summary>
        /// Taken from the page view model's BlindsModel at construction; ShowDialog refreshes its
        /// file list before every showing.
        /// </summary>
        private GameHistoryModel _gameHistory;
        private SeasonData _season;

        public GameHistoryData SelectedGameData
        {
            get;
            private set;
        }

        /// <summary>
        /// Set only by ShowCurrentContentView, which clears all three first, so after any option
        /// change exactly one is true for indexes 0 to 2 and none for any other index.
        /// </summary>
        public bool AddGameHistoryFile { get; private set; }
        public bool AddImportedFile { get; private set; }
        public bool AddBlankGame { get; private set; }

        /// <summary>
        /// Assigned before CreateDialogView runs, so the upgrade callback built there can close
        /// this same dialog.
        /// </summary>
        private XDialogBox _dlg;
        GameHistoryListView _gameHistoryListView;
        ImportGameTabView _importGameTabView;
        XLinearLayoutView _upgradeNeededForImportView;

        public AddGameResultsDialog(XPagesViewModel pageViewModel, SeasonData season)
        {
            _pagesViewModel = pageViewModel;
            _gameHistory = pageViewModel.BlindsModel.GameHistory;
            _season = season;

            _dlg = new XDialogBox();
            _dlg.Caption = "Add Game Results to Season";
            _dlg.DialogView = CreateDialogView();
            _dlg.DialogView.FillParent = true;

            // Cancel is the only custom button, and index 0 marks it as the cancel action.
            _dlg.CustomButtons = new[] { "Cancel" }; _dlg.CancelButtonIndex = 0;
        }

        XView CreateDialogView()
        {
            // Local factory so the three option buttons share the same margins.
            XRadioButtonView NewRadioButton(string i) => new(i) { Margins = new(2, 3) };

            var optionsLayout = new XLinearLayoutView(XOrientation.Horizontal);
            optionsLayout.Padding = new(2, 6, 2, 9);   //left, top, right, bottom

            optionsLayout.Add(NewRadioButton("Game History"));
            optionsLayout.Add(NewRadioButton("Import"));
            optionsLayout.Add(NewRadioButton("Blank Game"));

            var optionsGroup = new XRadioButtonGroup();
            // Buttons are collected from the layout in the order they were added, so CheckedIndex
            // 0, 1 and 2 mean Game History, Import and Blank Game, which the switch below depends
            // on.
            optionsGroup.AddRadioButtonsFrom(optionsLayout);

            optionsGroup.CheckedIndex = 0;   //check the FIRST radio button 

            //create a content views for each tab
            _gameHistoryListView = new GameHistoryListView(_gameHistory, true, _season);
            _gameHistoryListView.Padding = _gameHistoryListView.Padding.WithTopSetTo(1);

            _importGameTabView = new ImportGameTabView(_pagesViewModel);
            _importGameTabView.PaddingAll = 12;

            // Closes the dialog with false before navigating to the upgrades page, so a pending
            // ShowDialog call finishes through its cancel branch.
            void upgradeToEnableFeature() { _dlg?.Close(false); _pagesViewModel.NavigateTo(XPageViewType.Upgrades); }
            var upgradeButton = XPageBaseView.NewUpgradeRequiredButton(AppSubscriptionLevel.NoAds, _pagesViewModel.BlindsModel, upgradeToEnableFeature);

            var txtMsg = XPageBaseView.NewUpgradeRequiredTextBox(AppSubscriptionLevel.NoAds, "Upgrade to enable importing of previously exported game results", _pagesViewModel.BlindsModel);
            txtMsg.WidthFillParent = true;

            _upgradeNeededForImportView = new XLinearLayoutView();
            _upgradeNeededForImportView.ContentAlignment = XContentAlignment.MiddleCenter;
            _upgradeNeededForImportView.Add(upgradeButton);
            _upgradeNeededForImportView.Add(txtMsg);

            var txtAddBlankGame = new XTextView("Add a blank game ready for you to enter results by hand");
            txtAddBlankGame.TextAlign = XContentAlignment.TopCenter;
            txtAddBlankGame.PaddingAll = 12;

            var dialogLayout = new XTableLayoutView();  //dialog layout
            dialogLayout.SetCellView(0, 0, optionsLayout, XContentAlignment.MiddleCenter);
            // Row 1 is only reserved here; ShowCurrentContentView fills it before this method
            // returns.
            dialogLayout.SetCellView(1, 0, null!);    //placeholder content
            dialogLayout.SetRowHeights(new float[] { -1, -2 });   //keep options row smallish
            dialogLayout.FillParent = true;

            //show current content upon changes to the selected option
            optionsGroup.CheckedViewChanged += (s, e) => ShowCurrentContentView();

            ShowCurrentContentView();   //show initial content

            return dialogLayout;


            // Declared after the return but still reachable, because C# local functions can be
            // called from anywhere in the enclosing method; it captures optionsGroup, dialogLayout
            // and txtAddBlankGame.
            void ShowCurrentContentView()
            {
                // Clears all flags first so a previous choice never survives a switch, e.g. going
                // from Import back to Game History leaves only AddGameHistoryFile set.
                AddGameHistoryFile = false;
                AddImportedFile = false;
                AddBlankGame = false;

                XView? currentSelectionView = null;
                switch (optionsGroup.CheckedIndex)
                {
                    default:
                        XLog.InternalError($"Invalid tab index {optionsGroup.CheckedIndex}");
                        break;
                    case 0:
                        AddGameHistoryFile = true;
                        currentSelectionView = _gameHistoryListView;
                        break;
                    case 1:
                        AddImportedFile = true;
                        // Checked on every switch to Import, so the choice between the import view
                        // and the upgrade prompt is made again each time; AddImportedFile is set
                        // either way.
                        if (AppConfig.UserHasFeatureImportLeagueGame)
                            currentSelectionView = _importGameTabView;
                        else
                            currentSelectionView = _upgradeNeededForImportView;
                        break;
                    case 2:
                        AddBlankGame = true;
                        currentSelectionView = txtAddBlankGame;
                        break;

                }

                // In the default case currentSelectionView is still null, and that null goes into
                // the content cell.
                dialogLayout.SetCellView(1, 0, currentSelectionView!);
            }
        }

        /// <summary>
        /// Return true for ok
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ShowDialog()
        {
            // Wipes the result and both tab views before showing, so a reused instance starts with
            // no stale selection or import.
            Clear();    //clear first anyway

            //update list
            await _gameHistory.UpdateGameHistoryFilesAsync();

            // A cancel result, including a close from the upgrade callback, clears the state again
            // and reports false.
            if (!await _dlg.ShowAsync())
            {
                //cancel
                Clear();
                return false;
            }

            //OK...
            if (AddGameHistoryFile)
            {

                // Taken from the list view at OK time; if nothing is selected, or the file is gone
                // from disk, the method returns false.
                var gameHistoryFile = _gameHistoryListView.SelectedGameHistoryFile;

                if (gameHistoryFile == null || !File.Exists(gameHistoryFile.PathAndFilename))
                {
                    //file does not exist
                    return false;
                }

                // Loads the file's game data asynchronously only after its existence has been
                // checked.
                SelectedGameData = await gameHistoryFile.GetGameDataAsync();
            }

            else if (AddImportedFile)
            {
                // Copied straight from the import tab.
                SelectedGameData = _importGameTabView.GameHistoryData;
            }

            else if (AddBlankGame)
            {
                //SelectedGameData should be null here

            }

            // For Blank Game, SelectedGameData is still null from Clear, so callers tell this case
            // apart through AddBlankGame.
            return true;
        }

        /// <summary>
        /// Depends on the list view and import tab built in the constructor; it resets the
        /// selection on both alongside the result.
        /// </summary>
        public void Clear()
        {
            SelectedGameData = null;    //clear anyway
            _gameHistoryListView.SelectedGameHistoryFile = null;
            _importGameTabView.Reset();
        }

    }
}

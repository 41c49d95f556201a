/*
 * Builds a scrolling details panel for one tournament player, made of views bound to a
 * TourneyPlayerViewModel. The constructor stores the view model and then builds every section
 * once. Each section's text, visibility, enabled and checked states follow view-model or per-row
 * properties through BindToSource; the only field is the view-model reference. User actions reach
 * the view model in two ways: a confirmed pick in the knocked-out-by selector is assigned to
 * KnockedOutByPlayer, and the latest-entry button calls OnGotoLatestEntryClicked. Each row of
 * tracking data gets a four-column line of label, value, Add checkbox and Undo checkbox.
 */
using System.Drawing;
using BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers
{
    public class TourneyPlayerView : XTableLayoutView
    {
        /// <summary>
        /// Every binding and handler below reads this one view model. Rows are created from
        /// AllRowData only once, during construction, so row data added to that collection later
        /// gets no row here.
        /// </summary>
        private readonly TourneyPlayerViewModel _tourneyPlayerViewModel;

        public TourneyPlayerView(TourneyPlayerViewModel tourneyPlayerViewModel)
        {
            _tourneyPlayerViewModel = tourneyPlayerViewModel;

            VerticalScrolling = true;

            // CreateView builds bindings against _tourneyPlayerViewModel, so the field has to be
            // assigned before this call.
            CreateView();
        }

        private void CreateView()
        {
            AddTitleView();
            AddNoSelectionMessageView();
            AddPlayerStatusMessageView();
            AddRows();
            AddKnockedOutBySection();
            AddReEntrySection();
            AddSeatingSection();
            AddUserSettings();
            AddGotoLatestEntryButton();
        }

        private void AddTitleView()
        {
            var titleTextView = new XTextView { BoldFont = true, WidthFillParent = true, TextAlign = XContentAlignment.TopCenter };
            titleTextView.BindToSource(nameof(titleTextView.Text), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.SelectedPlayerDisplayName));

            Add(titleTextView);
        }

        private void AddNoSelectionMessageView()
        {
            // The text starts empty; what it shows and whether it is visible come only from the
            // two bindings below.
            var msgTextView = Theme2.CenterText("");
            msgTextView.ForeColor = System.Drawing.Color.Gray;

            msgTextView.BindToSource(nameof(msgTextView.Visible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.NoSelectionMessageVisible));
            msgTextView.BindToSource(nameof(msgTextView.Text), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.NoSelectionMessage));

            Add(msgTextView);
        }

        private void AddPlayerStatusMessageView()
        {
            var msgTextView = Theme2.CenterText("");
            // Unlike the no-selection message, this one sets GoneWhenNotVisible to false instead
            // of leaving the default.
            msgTextView.GoneWhenNotVisible = false;
            msgTextView.ForeColor = System.Drawing.Color.Gray;

            msgTextView.BindToSource(nameof(msgTextView.Visible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.PlayerStatusMessageVisible));
            msgTextView.BindToSource(nameof(msgTextView.Text), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.PlayerStatusMessage));

            Add(msgTextView);
        }

        private void AddRows()
        {
            var rowsContainer = new XTableLayoutView();
            rowsContainer.Margins = new XThickness(0, 0, 0, 9);
            // Four columns: 0 holds the label, 1 the value, 2 the Add checkbox and 3 the Undo
            // checkbox.
            rowsContainer.SetColumnWidths(-1, -1, -1, -1);

            // The width of " Yes " in this view's font becomes the minimum width of every value
            // cell, so the value column's width does not depend on each row's shorter text.
            int valueWidth = XPlatform.MeasureText(Font, " Yes ").Width;

            var addHeaderTextView = new XTextView("Add");
            var undoHeaderTextView = new XTextView("Undo");

            // For both headers, whether they collapse when hidden is bound separately from whether
            // they are shown. Add is shown by ShowHeaderAdd and Undo by ShowHeaderUndo.
            addHeaderTextView.BindToSource(nameof(addHeaderTextView.GoneWhenNotVisible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.AddUndoHeadersGoneWhenNotVisible));
            undoHeaderTextView.BindToSource(nameof(undoHeaderTextView.GoneWhenNotVisible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.AddUndoHeadersGoneWhenNotVisible));

            addHeaderTextView.BindToSource(nameof(addHeaderTextView.Visible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.ShowHeaderAdd));
            undoHeaderTextView.BindToSource(nameof(addHeaderTextView.Visible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.ShowHeaderUndo));

            // The headers take row 0 in columns 2 and 3, above the checkbox columns. The label and
            // value columns have no header.
            rowsContainer.SetCellView(0, 2, addHeaderTextView);
            rowsContainer.SetCellView(0, 3, undoHeaderTextView);

            int rowIndex;
            foreach (TourneyPlayerViewRowData rowData in _tourneyPlayerViewModel.AllRowData)
            {
                // The next free row is read from RowCount on each pass. Rows therefore follow the
                // header row in the order AllRowData yields them.
                rowIndex = rowsContainer.RowCount;

                var labelTextView = new XTextView($"{rowData.LabelText}:");
                labelTextView.WidthFillParent = true;
                labelTextView.TextAlign = XContentAlignment.MiddleRight;
                // The label is colored by the row's tracking action, and its text is fixed when
                // the row is created. The value text is bound and can change.
                labelTextView.ForeColor = rowData.RowTrackingAction.ActionTextColor;
                labelTextView.BindToSource(nameof(labelTextView.Visible), rowData, nameof(TourneyPlayerViewRowData.LabelAndValueVisible));
                labelTextView.BindToSource(nameof(labelTextView.GoneWhenNotVisible), rowData, nameof(TourneyPlayerViewRowData.LabelValueGoneWhenNotVisible));

                var valueTextView = new XTextView();
                valueTextView.TextAlign = XContentAlignment.MiddleCenter;
                valueTextView.Margins = new XThickness(6, 3);
                // This applies the width measured before the loop.
                valueTextView.MinimumContentWidth = valueWidth;
                valueTextView.BindToSource(nameof(valueTextView.Text), rowData, nameof(TourneyPlayerViewRowData.ValueText));
                valueTextView.BindToSource(nameof(valueTextView.Visible), rowData, nameof(TourneyPlayerViewRowData.LabelAndValueVisible));
                valueTextView.BindToSource(nameof(valueTextView.GoneWhenNotVisible), rowData, nameof(TourneyPlayerViewRowData.LabelValueGoneWhenNotVisible));

                // Both checkboxes have empty captions because the label column names the row. Each
                // one's Visible, Enabled and Checked states come from its own AddOption or
                // UndoOption properties on the row data.
                var addCheckbox = new XCheckboxView("");
                addCheckbox.BindToSource(nameof(addCheckbox.Visible), rowData, nameof(TourneyPlayerViewRowData.AddOptionVisible));
                addCheckbox.BindToSource(nameof(addCheckbox.GoneWhenNotVisible), rowData, nameof(TourneyPlayerViewRowData.ActionsGoneWhenNotVisible));
                addCheckbox.BindToSource(nameof(addCheckbox.Enabled), rowData, nameof(TourneyPlayerViewRowData.AddOptionEnabled));
                addCheckbox.BindToSource(nameof(addCheckbox.Checked), rowData, nameof(TourneyPlayerViewRowData.AddOptionChecked));

                var undoCheckbox = new XCheckboxView("");
                undoCheckbox.HeightFillParent = true;
                undoCheckbox.BindToSource(nameof(undoCheckbox.Visible), rowData, nameof(TourneyPlayerViewRowData.UndoOptionVisible));
                undoCheckbox.BindToSource(nameof(undoCheckbox.GoneWhenNotVisible), rowData, nameof(TourneyPlayerViewRowData.ActionsGoneWhenNotVisible));
                undoCheckbox.BindToSource(nameof(undoCheckbox.Enabled), rowData, nameof(TourneyPlayerViewRowData.UndoOptionEnabled));
                undoCheckbox.BindToSource(nameof(undoCheckbox.Checked), rowData, nameof(TourneyPlayerViewRowData.UndoOptionChecked));

                rowsContainer.SetCellView(rowIndex, 0, labelTextView);
                rowsContainer.SetCellView(rowIndex, 1, valueTextView);
                rowsContainer.SetCellView(rowIndex, 2, addCheckbox);
                // Only the Undo checkbox is right-aligned in its cell and set to fill the row
                // height.
                rowsContainer.SetCellView(rowIndex, 3, undoCheckbox, XContentAlignment.MiddleRight);
            }

            Add(rowsContainer);

            // This runs after Add and centers the grid at the top of the cell it now occupies in
            // this outer table. The knocked-out-by, re-entry, seating and go-to sections do the
            // same.
            SetCellAlignment(rowsContainer, XContentAlignment.TopCenter);
        }

        private void AddKnockedOutBySection()
        {
            var knockedOutByContainerView = new XTableLayoutView();
            knockedOutByContainerView.WidthFillParent = true;
            var knockedOutByView = new KnockedOutBySelectionView();
            // The lambda captures this selector instance, so the handler asks that same view to
            // open the picker.
            knockedOutByView.SelectPlayerClicked += () => OnSelectKnockedOutByPlayer(knockedOutByView);

            knockedOutByView.BindToSource(nameof(knockedOutByView.Enabled), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.KnockedOutByEnabled));
            knockedOutByView.BindToSource(nameof(knockedOutByView.KnockedOutByPlayer), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.KnockedOutByPlayer));

            var bountyTextView = Theme2.CenterText("");
            bountyTextView.BindToSource(nameof(bountyTextView.Text), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.BountyTransferMessage));

            knockedOutByContainerView.SetCellView(0, 0, knockedOutByView, XContentAlignment.MiddleCenter);
            knockedOutByContainerView.SetCellView(1, 0, bountyTextView);

            Add(knockedOutByContainerView);

            SetCellAlignment(knockedOutByContainerView, XContentAlignment.TopCenter);
        }

        // The knocker is picked from the players still in the tournament; cancelling keeps the
        // current choice.
        private async void OnSelectKnockedOutByPlayer(KnockedOutBySelectionView knockedOutByView)
        {
            // The selected entry, the current knocker and the remaining players are read when the
            // click happens, not when the view was built.
            var (saveClicked, selectedPlayer) = await knockedOutByView.SelectKnockedOutByPlayer(_tourneyPlayerViewModel.SelectedPlayerEntry,
                _tourneyPlayerViewModel.KnockedOutByPlayer, _tourneyPlayerViewModel.GetPlayersRemainingInTournament(), showSaveButton: false);
            if (saveClicked)
                _tourneyPlayerViewModel.KnockedOutByPlayer = selectedPlayer;
        }

        private void AddReEntrySection()
        {
            var reEntryContainerView = new XTableLayoutView();
            reEntryContainerView.WidthFillParent = true;
            // Whether the box is enabled or checked comes from ReEntryEnabled and ReEntryChecked.
            var reEntryCheckbox = Theme2.Checkbox("  Re-Enter\n  ( Knockout + Entry )", false);

            reEntryCheckbox.BindToSource(nameof(reEntryCheckbox.Enabled), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.ReEntryEnabled));
            reEntryCheckbox.BindToSource(nameof(reEntryCheckbox.Checked), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.ReEntryChecked));

            // The divider sits in row 0 and the checkbox in row 1. Visibility is bound on the
            // container, so both hide together when ReEntryVisible is false.
            reEntryContainerView.SetCellView(0, 0, Theme2.Divider(0, -1));
            reEntryContainerView.SetCellView(1, 0, reEntryCheckbox);

            reEntryContainerView.BindToSource(nameof(reEntryContainerView.Visible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.ReEntryVisible));
            
            Add(reEntryContainerView);

            SetCellAlignment(reEntryContainerView, XContentAlignment.TopCenter);
        }

        private void AddSeatingSection()
        {
            var seatingContainerView = new XTableLayoutView();
            seatingContainerView.WidthFillParent = true;
            var seatInfoTextView = Theme2.CenterText("");

            // Enabled is bound on the seat text itself, while SeatingSectionVisible controls the
            // whole container.
            seatInfoTextView.BindToSource(nameof(seatInfoTextView.Enabled), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.SeatingSectionEnabled));
            seatInfoTextView.BindToSource(nameof(seatInfoTextView.Text), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.SeatInfoText));

            // As in the re-entry section, the divider goes in row 0 and hides with the section.
            seatingContainerView.SetCellView(0, 0, Theme2.Divider(0, -1));
            seatingContainerView.SetCellView(1, 0, seatInfoTextView);

            seatingContainerView.BindToSource(nameof(seatingContainerView.Visible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.SeatingSectionVisible));

            Add(seatingContainerView);

            SetCellAlignment(seatingContainerView, XContentAlignment.TopCenter);
        }

        private void AddUserSettings()
        {
            var userSettingsView = new XLinearLayoutView();
            // The whole block, divider included, shows or hides with ShowUndoOptionsVisible.
            userSettingsView.BindToSource(nameof(userSettingsView.Visible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.ShowUndoOptionsVisible));

            // This Theme2.Checkbox overload takes the view model and a property name and ties the
            // box to ShowUndoOptionsChecked, with no separate BindToSource call.
            var showUndoCheckbox = Theme2.Checkbox("  Show Undo options", _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.ShowUndoOptionsChecked));

            // The cast picks the string-taking Divider overload for a null argument. The other
            // sections use the numeric overload instead.
            userSettingsView.Add(Theme2.Divider((string)null));
            userSettingsView.Add(showUndoCheckbox);

            Add(userSettingsView);
        }

        private void AddGotoLatestEntryButton()
        {
            var gotoContainerView = new XTableLayoutView();
            gotoContainerView.WidthFillParent = true;
            var btn = new XCustomButton("Go to Player's Latest Entry");
            // This shrinks the button text to 80% of the default size.
            btn.FontSize *= 0.8f;
            // The click is passed straight to the view model, which handles the navigation itself.
            btn.Click += (s, e) => { _tourneyPlayerViewModel.OnGotoLatestEntryClicked(); };

            // The button is placed in row 1, and nothing is set in row 0 of this container.
            gotoContainerView.SetCellView(1, 0, btn, XContentAlignment.MiddleCenter);
            gotoContainerView.BindToSource(nameof(gotoContainerView.Visible), _tourneyPlayerViewModel, nameof(TourneyPlayerViewModel.GotoLatestEntryVisible));

            Add(gotoContainerView);

            SetCellAlignment(gotoContainerView, XContentAlignment.TopCenter);
        }
    }
}

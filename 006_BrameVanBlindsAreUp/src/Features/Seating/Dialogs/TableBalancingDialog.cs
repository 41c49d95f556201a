/*
 * Shows a dialog listing table balancing suggestions as clickable panels and returns the one the
 * user picks. ShowAsync clears the previous choice and rebuilds the panel list from the given
 * suggestions, or from the seating model when none are given. It then awaits the dialog. Clicking
 * a panel stores its suggestion and closes the dialog. Closing with the single Close button
 * returns null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Dialogs
{
    public class TableBalancingDialog
    {
        public TableBalancingDialog(SeatingModel seating)
        {
            _seating = seating;

            _actionPanels = new XLinearLayoutView
            {
                VerticalScrolling = true,
                WidthFillParent = true,
            };

            _dlg = new XDialogBoxWithCustomOkButton
            {
                Caption = "Table Balancing Suggestions",
                CustomButtons = ["Close"],
                AcceptButtonIndex = 0,
                CancelButtonIndex = 0,
                DialogView = _actionPanels,
            };
        }

        public async Task<TableBalancingSuggestion?> ShowAsync(IReadOnlyList<TableBalancingSuggestion>? suggestions = null)
        {
            // Cleared first so that a choice from an earlier showing is not returned when the
            // dialog is simply closed.
            SelectedSuggestion = null;

            await UpdateDialogView(suggestions);
            await _dlg.ShowAsync();

            return SelectedSuggestion;
        }

        public TableBalancingSuggestion? SelectedSuggestion { get; private set; }

        public void OnSelectSuggestion(TableBalancingSuggestion suggestion)
        {
            SelectedSuggestion = suggestion;
            _dlg.Close(false);
        }

        private async Task UpdateDialogView(IReadOnlyList<TableBalancingSuggestion>? suggestions = null)
        {
            _actionPanels.Clear();

            // Only a null argument triggers a query to the model; a caller passing an empty list
            // gets the "no suggestions" text without a query.
            suggestions ??= await _seating.GetTableBalancingSuggestions();

            if (suggestions.Count == 0)
            {
                _actionPanels.Add(new XTextView("No suggestions at this time."));
            }
            else
            {
                // Layout is suspended while panels are added and resumed once after the loop, so
                // the panels are laid out together.
                _actionPanels.SuspendLayout();

                foreach (var suggestion in suggestions)
                {
                    var panel = new XTextPanel
                    {
                        Title = suggestion.Title,
                        Text = suggestion.Text,
                        ShowRightArrow = suggestion.HasNextStep,
                        ClickAction = () => OnSelectSuggestion(suggestion),
                    };

                    _actionPanels.Add(panel);
                }

                _actionPanels.ResumeLayout();
            }
        }

        private readonly SeatingModel _seating;
        private readonly XDialogBoxWithCustomOkButton _dlg;
        private XLinearLayoutView _actionPanels;
    }
}

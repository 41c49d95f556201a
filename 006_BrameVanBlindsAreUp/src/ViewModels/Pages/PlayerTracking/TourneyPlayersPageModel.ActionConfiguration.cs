/*
 * Configures the tournament players page either for one tracking operation (adding or undoing one
 * tracking action) or for all actions at once. The NeedConfigureFor methods only record a request
 * in NeedConfigure and RequestConfigureForTrackingOp. DoConfiguration then applies it: it sets the
 * page title, multi-select and action button, and passes the configured operation to
 * TourneyPlayerViewModel. Afterwards, OnPlayerSelectionChanged rebuilds the action button for the
 * current selection. It uses the configured operation, or the selected actions list when no
 * operation is configured.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

using System.Drawing;

using XLib;

using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.ViewModels;

namespace BrameVan.BlindsAreUp.ViewModels.Pages.PlayerTracking
{
    public partial class TourneyPlayersPageModel: XObject
    {

        public string PageTitle
        {
            get => GetString("", nameof(PageTitle));
            private set => Set(value, nameof(PageTitle));
        }

        /// <summary>
        /// Request will be handled on next DoConfiguration()
        /// </summary>
        public void NeedConfigureForAllActions()
        {
            NeedConfigure = true;
            // A null request means DoConfiguration will set up all-actions mode.
            RequestConfigureForTrackingOp = null;
        }

        /// <summary>
        /// Request will be handled on next DoConfiguration()
        /// </summary>
        public void NeedConfigureForAdd(PlayerTrackingType playerTrackingType)
        {
            NeedConfigure = true;
            RequestConfigureForTrackingOp = new PlayerTrackingOp(true, playerTrackingType);
        }

        /// <summary>
        /// Request will be handled on next DoConfiguration()
        /// </summary>
        public void NeedConfigureForUndo(PlayerTrackingType playerTrackingType)
        {
            NeedConfigure = true;
            RequestConfigureForTrackingOp = new PlayerTrackingOp(false, playerTrackingType);
        }

        /// <summary>
        /// Does a configuration based on configure request preset by any of the call to one of NeedsConfigureFor*** methods
        /// </summary>
        public void DoConfiguration()
        {
            // Keeps MultiSelectEnabled and the player view model's no-selection message in step.
            void SetMultiSelect(bool multiSelectEnabled)
            {
                MultiSelectEnabled = multiSelectEnabled;
                TourneyPlayerViewModel.UpdateNoSelectionMessage(multiSelectEnabled);
            }

            // ConfiguredTrackingOp is later read by OnPlayerSelectionChanged to choose between
            // single-operation and all-actions button handling.
            ConfiguredTrackingOp = RequestConfigureForTrackingOp;

            NeedConfigure = false;

            if (ConfiguredTrackingOp != null)
            {
                bool add = ConfiguredTrackingOp.Value.IsAdd;
                PlayerTrackingAction action = ConfiguredTrackingOp.Value.Action;

                PageTitle = add ? action.PageTitleForAdd : action.PageTitleForUndo;
                SetMultiSelect(add ? action.EnableMultiSelectForAdd : action.EnableMultiSelectForUndo);

                // No player status and a ticked count of 0 are passed, so the initial button
                // reflects an empty selection.
                action.ActionButtonProperties(add, null, 0, out string text, out bool enabled);
                UpdateActionButton(enabled, text, action.ActionTextColor);
            }
            else
            {
                // All-actions mode starts with multi-select off, and the button is built from
                // whatever player and actions are currently selected.
                PageTitle = "Tournament Players";
                SetMultiSelect(false);

                UpdateActionButtonForAllActions();
            }

            // Runs in both branches, receiving null in all-actions mode.
            TourneyPlayerViewModel.ConfigureForTrackingOp(ConfiguredTrackingOp);
        }

        public void OnPlayerSelectionChanged(PlayerEntry playerEntry, int tickedPlayerCount)
        {
            TourneyPlayerViewModel.SelectedPlayerEntry = playerEntry;
            {
                // In all-actions mode the button is refreshed from the selected player and the
                // selected actions.
                if (ConfiguredTrackingOp is PlayerTrackingOp op)
                {
                    bool add = op.IsAdd;
                    PlayerTrackingAction action = op.Action;

                    action.ActionButtonProperties(add,
                                                  playerEntry?.PlayerStatus,
                                                  tickedPlayerCount,
                                                  out string text,
                                                  out bool enabled);

                    // Only add buttons take the action's text color; undo buttons are black.
                    Color color = add ? action.ActionTextColor : Color.Black;

                    UpdateActionButton(enabled, text, color);
                }
                else
                {
                    UpdateActionButtonForAllActions();
                }
            }
        }

        /// <summary>
        /// Chooses the button by case: no player status gives a disabled prompt, and no selected
        /// actions gives another. Exactly one selected action is delegated to that action with a
        /// ticked count of 0. Several actions give an enabled summary; for example, two selected
        /// actions give the short screen name, a colon, a line break and "2 Actions", in black.
        /// </summary>
        private void UpdateActionButtonForAllActions()
        {
            // Stays false unless the single-action call sets it or several actions are selected.
            bool enabled = false;

            string text;
            Color textColor = Color.Black;

            // Null both when no entry is selected and when the entry has no player status.
            var psr = TourneyPlayerViewModel.SelectedPlayerEntry?.PlayerStatus;

            if (psr == null)
            {
                text = "Player\nNot Selected";
            }
            else if (TourneyPlayerViewModel.SelectedActions.Count == 0)
            {
                text = "Action\nNot Selected";
            }
            else if (TourneyPlayerViewModel.SelectedActions.Count == 1)
            {
                var op = TourneyPlayerViewModel.SelectedActions[0];

                op.Action.ActionButtonProperties(op.IsAdd, psr, 0, out text, out enabled);

                textColor = op.Action.ActionTextColor;
            }
            else
            {
                enabled = true;

                text = $"{psr.GetShortScreenName ()}:" + "\n" + $"{TourneyPlayerViewModel.SelectedActions.Count} Actions";
            }

            UpdateActionButton(enabled, text, textColor);
        }        
    }
}

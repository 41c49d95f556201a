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
        /// <summary>
        /// Page model for picking tournament players and applying tracking actions; it is
        /// configured either for a single add/undo operation or for all actions.
        /// </summary>
        public TourneyPlayersPageModel(XPagesViewModel pagesViewModel)
        {
            _pagesViewModel = pagesViewModel;
            _gameStatus = _pagesViewModel.BlindsModel.GameStatus;
            TourneyPlayerViewModel = new TourneyPlayerViewModel(_gameStatus);

            // Only while configured for all actions does a change in the chosen actions refresh
            // the action button.
            TourneyPlayerViewModel.SelectedActions.CollectionChanged += OnSelectedActionsCollectionChanged;

            PageTitle = " ";
            MultiSelectEnabled = false;

            ActionButtonEnabled = false;
            ActionButtonText = "";
            ActionButtonTextColor = Color.Black;
        }

        public string PageTitle
        {
            get => GetString("", nameof(PageTitle));
            private set => Set(value, nameof(PageTitle));
        }

        private bool MultiSelectEnabled { set => Set(value, nameof(MultiSelectEnabled)); }
        private bool ActionButtonEnabled { set => Set(value, nameof(ActionButtonEnabled)); }
        private string ActionButtonText { set => Set(value, nameof(ActionButtonText)); }
        private Color ActionButtonTextColor { set => Set(value, nameof(ActionButtonTextColor)); }

        /// <summary>
        /// Request will be handled on next DoConfiguration()
        /// </summary>
        public void NeedConfigureForAllActions()
        {
            NeedConfigure = true;
            // A null operation means the page shows all actions; the request takes effect on the
            // next DoConfiguration().
            NeedConfigureForTrackingOp = null;
        }

        /// <summary>
        /// Request will be handled on next DoConfiguration()
        /// </summary>
        public void NeedConfigureForAdd(PlayerTrackingType playerTrackingType)
        {
            NeedConfigure = true;
            NeedConfigureForTrackingOp = new PlayerTrackingOp(true, playerTrackingType);
        }

        /// <summary>
        /// Request will be handled on next DoConfiguration()
        /// </summary>
        public void NeedConfigureForUndo(PlayerTrackingType playerTrackingType)
        {
            NeedConfigure = true;
            NeedConfigureForTrackingOp = new PlayerTrackingOp(false, playerTrackingType);
        }

        /// <summary>
        /// Does a configuration based on configure request preset by any of the call to one of NeedsConfigureFor*** methods
        /// </summary>
        public void DoConfiguration()
        {
            void SetMultiSelect(bool multiSelectEnabled)
            {
                MultiSelectEnabled = multiSelectEnabled;
                TourneyPlayerViewModel.UpdateNoSelectionMessage(multiSelectEnabled);
            }

            // The pending request is consumed here, so calling DoConfiguration() again without a
            // new request reapplies the same operation.
            ConfiguredForTrackingOp = NeedConfigureForTrackingOp;

            NeedConfigure = false;

            if (ConfiguredForTrackingOp != null)
            {
                bool add = ConfiguredForTrackingOp.Value.IsAdd;
                PlayerTrackingAction action = ConfiguredForTrackingOp.Value.Action;

                PageTitle = add ? action.PageTitleForAdd : action.PageTitleForUndo;
                SetMultiSelect(add ? action.EnableMultiSelectForAdd : action.EnableMultiSelectForUndo);

                // Before any player is picked, the button state is computed with no player status
                // and a ticked count of zero.
                action.ActionButtonProperties(add, null, 0, out string text, out bool enabled);
                UpdateActionButton(enabled, text, action.ActionTextColor);
            }
            else
            {
                PageTitle = "Tournament Players";
                SetMultiSelect(false);

                UpdateActionButtonForAllActions();
            }

            // Runs after the title and button are set, for both a single operation and all actions
            // (null).
            TourneyPlayerViewModel.ConfigureForTrackingOp(ConfiguredForTrackingOp);
        }

        public void OnPlayerSelectionChanged(PlayerEntry playerEntry, int tickedPlayerCount)
        {
            TourneyPlayerViewModel.SelectedPlayerEntry = playerEntry;
            {
                // In all-actions mode the button is left alone here; it is refreshed by changes to
                // the selected actions.
                if (ConfiguredForTrackingOp is PlayerTrackingOp op)
                {
                    bool add = op.IsAdd;
                    PlayerTrackingAction action = op.Action;

                    action.ActionButtonProperties(add,
                                                  playerEntry?.PlayerStatus,
                                                  tickedPlayerCount,
                                                  out string text,
                                                  out bool enabled);

                    // Undo operations always use black text; only add operations take the action's
                    // colour.
                    Color color = add ? action.ActionTextColor : Color.Black;

                    UpdateActionButton(enabled, text, color);
                }
            }
        }

        /// <summary>
        /// Returns true if all actions were successful, otherwise false
        /// </summary>
        public bool OnActionButtonClicked(List<PlayerStatus> selectedPlayerStatuses)
        {
            // A null list counts as failure and changes nothing.
            if (!XLog.AssertNotNull(selectedPlayerStatuses, nameof(selectedPlayerStatuses)))
                return false;

            bool success = true;

            // Works on a copy, so the reordering below never changes the selected actions the view
            // shows.
            var actions = TourneyPlayerViewModel.SelectedActions.OwnSafeCopy();

            // Move the player op after the knock-out op, if needed
            {
                // When a knockout is being added, the player add is moved to the end so each
                // player runs the knockout op before the player op. For example [Player, Knockout]
                // becomes [Knockout, Player].
                int index = actions.FindIndex(op => op.IsAdd && op.PlayerTrackingType == PlayerTrackingType.Knockout);
                if (index != -1)
                {
                    int other = actions.FindIndex(op => op.IsAdd && op.PlayerTrackingType == PlayerTrackingType.Player);

                    if (other != -1)
                    {
                        var op = actions[other];

                        actions.RemoveAt(other);
                        actions.Add(op);
                    }
                }
            }

            // Every op is applied to every selected player even after a failure, so one failing op
            // does not stop the others.
            foreach (var playerStatus in selectedPlayerStatuses)
            {
                foreach (var op in actions)
                {
                    if (!_gameStatus.DoAction(op, playerStatus))
                    {
                        success = false;
                    }
                }
            }

            // Navigates back only when a single operation succeeded; in all-actions mode, or after
            // a failure, the page stays and refreshes.
            if (success && ConfiguredForTrackingOp != null)
            {
                _pagesViewModel.NavigateBack();
            }
            else
            {
                TourneyPlayerViewModel.Update();
            }
            
            return success;
        }

        private void OnSelectedActionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (ConfiguredForTrackingOp == null)
            {
                UpdateActionButtonForAllActions();
            }
        }

        private void UpdateActionButtonForAllActions()
        {
            bool enabled = false;

            string text;
            Color textColor = Color.Black;

            var psr = TourneyPlayerViewModel.SelectedPlayerEntry?.PlayerStatus;

            // The checks run in order: no player, then no action, then one action, then several.
            // With several actions the button is always enabled.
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

                // With exactly one action, that action decides the text, the enabled state and the
                // colour.
                op.Action.ActionButtonProperties(op.IsAdd, psr, 0, out text, out enabled);

                textColor = op.Action.ActionTextColor;
            }
            else
            {
                enabled = true;

                text = $"{psr.GetShortName ()}:" + "\n" + $"{TourneyPlayerViewModel.SelectedActions.Count} Actions";
            }

            UpdateActionButton(enabled, text, textColor);
        }        

        /// <summary>
        /// Only the latest values are kept. The shown properties are written 100 ms after the last
        /// call, so rapid selection changes cause a single update.
        /// </summary>
        private void UpdateActionButton(bool enabled, string text, Color textColor)
        {
            _actionButtonEnabled = enabled;
            _actionButtonText = text;
            _actionButtonColor = textColor;

            if(_delayedUpdateActionButton == null)
            {
                _delayedUpdateActionButton = new XDelayedTask(UpdateActionButtonNow, 100, true);
            }

            _delayedUpdateActionButton.Start();
        }

        private void UpdateActionButtonNow()
        {
            ActionButtonEnabled = _actionButtonEnabled;
            ActionButtonText = _actionButtonText;
            ActionButtonTextColor = _actionButtonColor;
        }
    }
}

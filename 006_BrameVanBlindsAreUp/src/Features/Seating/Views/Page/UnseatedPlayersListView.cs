/*
 * Shows a header with the unseated player count above a column of UnseatedPlayerItemView rows that
 * mirror a shared PlayerStatus collection. Each collection change starts a delayed task (200).
 * When the task fires, a rebuild runs on a background thread, works from a copy of the collection,
 * and sends every view change to the UI thread. Three volatile flags guarded by a lock allow one
 * rebuild at a time: a change that arrives mid-rebuild cancels its loop and queues one fresh pass.
 */
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using System.Drawing;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Seating.Views.Page
{
    public class UnseatedPlayersListView : XTableLayoutView
    {
        public UnseatedPlayersListView(XCollection<PlayerStatus> unseatedPlayers)
        {
            _unseatedPlayers = unseatedPlayers;

            // Stays hidden until a sync finds at least one player.
            this.Visible = false;
            CreateWaitingListView();

            _delayedSyncList = new XDelayedTask(SyncWaitingListDelayed, 200);
            _unseatedPlayers.CollectionChanged += (s, e) => _delayedSyncList.Start();
            // Started once here so the initial contents appear without waiting for a change.
            _delayedSyncList.Start();
        }

        private void CreateWaitingListView()
        {
            this.WidthFillParent = true;
            BackColor = Color.WhiteSmoke;
            SetCellView(0, 0, CreateHeaderView());
            SetCellView(1, 0, CreatePlayerListView());
        }

        private XView CreateHeaderView()
        {
            // Header
            _txtTitle = new XTextView("Waiting List / Unseated");
            _txtTitle.BoldFont = true;
            _txtPlayerCount = new XTextView();

            // Header layout
            var headerLayout = new XTableLayoutView();
            headerLayout.Margins = new XThickness(2, 0);
            headerLayout.PaddingAll = 5;
            headerLayout.BordersAll = 1;
            headerLayout.BorderColor = Color.LightGray;
            headerLayout.SetCellView(0, 0, _txtTitle);
            headerLayout.SetCellView(0, 1, _txtPlayerCount);

            // Set column widths - starting at left
            headerLayout.SetColumnWidths(-2, -1);

            return headerLayout;
        }

        private XView CreatePlayerListView()
        {
            // Player rows
            _playerListLayout = new XTableLayoutView();
            _playerListLayout.Margins = new XThickness(20, 0, 2, 0);

            return _playerListLayout;
        }

        private XTextView _txtTitle;
        private XTextView _txtPlayerCount;
        private XTableLayoutView _playerListLayout;

        #region Internal List
        private readonly object _lockSync = new object();
        private XCollection<PlayerStatus> _unseatedPlayers;
        private XDelayedTask _delayedSyncList;
        /// <summary>
        /// _inSync is true while a pass runs or is queued; _cancelResync ends the running loop
        /// early; _needResync makes the finishing pass start another.
        /// </summary>
        volatile bool _inSync;
        volatile bool _cancelResync;
        volatile bool _needResync;
        private void SyncWaitingListDelayed()
        {
            lock (_lockSync)
            {
                // A pass is already running: it is told to stop early and rerun itself, instead of
                // starting a second concurrent pass.
                if (_inSync)
                {
                    _cancelResync = true;
                    _needResync = true;
                    return;
                }
                _inSync = true;
                _cancelResync = false;
                _needResync = false;
                XObject.PostToBackgroundThread(SyncWaitingList);
            }
        }
        private async void SyncWaitingList()
        {
            XLog.AssertNotOnUIThread(nameof(SyncWaitingList));

            // The copy keeps the count and indices fixed across the awaits; later changes are
            // handled by the queued resync.
            var unseatedPlayers = _unseatedPlayers.SafeCopy();
            var nPlayers = unseatedPlayers.Count;

            // If no players then hide the list
            if (nPlayers == 0)
            {
                // No early return: the count text and RowCount are still set to zero below.
                await RunOnUIThreadAsync(() => this.Visible = false);
            }

            // Update the count
            await RunOnUIThreadAsync(() =>
            {
                // For example, 1 gives "1 player", while 0 or 3 give "0 players" or "3 players".
                string pS = nPlayers == 1 ? "" : "s";
                _txtPlayerCount.Text = $"{nPlayers} player{pS}";
            });

            // Update the number of rows in the reused layout
            await RunOnUIThreadAsync(() =>
            {
                // Resized before the loop so row i exists for each player; item views already in
                // those rows are reused rather than recreated.
                _playerListLayout.RowCount = nPlayers;
            });

            // Loop through the list of unseated players upgrading views as needed
            for (int i = 0; i < nPlayers; i++)
            {
                var ps = unseatedPlayers[i];
                // A null result means this row has no item view yet.
                var playerView = _playerListLayout.GetCellView(i, 0) as UnseatedPlayerItemView;
                // If the player view doesn't exist, then create it
                if (playerView == null)
                {
                    // The lambda reads the shared loop variable i; awaiting here runs it before i
                    // changes.
                    await RunOnUIThreadAsync(() =>
                    {
                        playerView = new UnseatedPlayerItemView();
                        playerView.PlayerStatus = ps;
                        _playerListLayout.SetCellView(i, 0, playerView);
                    });
                }
                else // Reuse by changing PlayerStatus
                {
                    await RunOnUIThreadAsync(() =>
                    {
                        playerView.PlayerStatus = ps;
                    });
                }
                // Checked after each row so a newer change ends this pass early, and the resync
                // redoes the list.
                if (_cancelResync) break;
            }

            // Show the player list once its been populated
            if (!_cancelResync && nPlayers > 0 && !this.Visible)
            {
                await RunOnUIThreadAsync(() => this.Visible = true);
            }

            lock (_lockSync)
            {
                // A change arrived during this pass: rerun on a background thread and leave
                // _inSync true, so new triggers keep deferring to it.
                if (_needResync)
                {
                    _cancelResync = false;
                    _needResync = false;
                    XObject.PostToBackgroundThread(SyncWaitingList);
                    return;
                }
                // All flags are cleared together, so the next delayed trigger starts a fresh pass.
                _inSync = false;
                _cancelResync = false;
                _needResync = false;
            }
        }
        #endregion
    }
}

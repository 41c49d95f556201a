using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime;
using System.Threading.Tasks;
using XLib;
using XLib.Drawing;
using XLib.Views;
using BrameVan.BlindsAreUp.Features.Seating.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;


namespace BrameVan.BlindsAreUp.Features.Seating.Views.Browser.SelectionDetails 
{
	/// <summary>
	/// Lists the unseated players, plus players being dragged with no target seat, rebuilding rows
	/// on a background thread whenever the collection, its sort order or the tentative seats
	/// change.
	/// </summary>
	public class UnseatedPlayersView : XTableLayoutView
	{
		public event Func<Task>      UnseatedActionButtonClicked;
		public event Action<PlayerStatus> PlayerSeatButtonClicked;
		public event Action<PlayerStatus> PlayerGoToButtonClicked;

		readonly SeatingModel                         _seating;
		readonly XCollection<PlayerStatus> _unseatedPlayers;
		XTextView                                     _txtTitle;
		MenuButton                                    _btnUnseatedActionMenu;
		XTableLayoutView                              _playerListLayout;
		volatile bool                                 _inSync;
		volatile bool                                 _cancelResync;
		volatile bool                                 _needResync;
		object                                        _lockSync   = new object();
		XDelayedTask                                  _delayedSyncList;

		public UnseatedPlayersView(SeatingModel seating)
		{
			_seating          = seating;
			_unseatedPlayers = _seating.UnseatedPlayers;

			ShowPlayerActionButtons  = false;

			CreateView();

			Bind("ShowPlayerActionButtons", OnShowPlayerActionButtonsChanged);

			// Bursts of change events within 200 ms collapse into a single resync.
			_delayedSyncList = new XDelayedTask(SyncWaitingListSafe, 200, false, true);
			_unseatedPlayers.CollectionChanged += (s, e) => _delayedSyncList.Start();
			_unseatedPlayers.CollectionSorted  += (s, e) => _delayedSyncList.Start();
			_seating.TentativePlayerSeatsCollectionChanged += _delayedSyncList.Start;

			_delayedSyncList.Start();
		}

		public bool ShowPlayerActionButtons 
		{
			get { return GetBool(false); }
			set { Set(value); }
		}

		private void CreateView()
		{
			WidthFillParent = true;
			BackColor       = Color.WhiteSmoke;

			SetCellView(0, 0, CreateHeaderView());
			SetCellView(1, 0, CreatePlayerListView());
		}

		private XView CreateHeaderView()
		{
			_txtTitle = new XTextView("Unseated / Waiting");
			_txtTitle.WordWrap  = false;
			_txtTitle.BoldFont  = true;
			_txtTitle.PaddingAll = 10;

			_btnUnseatedActionMenu = new MenuButton("", _btnUnseatedAction_Click);
			_btnUnseatedActionMenu.Visible  = false;

			if(AppConfig.EnableSeatingWarnings)
				_btnUnseatedActionMenu.BindOneWayToSource("ShowWarningIcon", _seating, "ShowUnseatedPlayersWarning");

			
			var layout = new XTableLayoutView();
			layout.Margins     = new XThickness(2, 0);
			layout.PaddingAll  = 0;

			layout.BordersAll  = 1;
			layout.BorderColor = Color.LightGray;

			layout.SetCellView(0, 0, _txtTitle);
			layout.SetCellView(0, 1, _btnUnseatedActionMenu, XContentAlignment.MiddleRight);
			layout.SetColumnWidths(-2, -1);
			return layout;
		}

		private XView CreatePlayerListView()
		{
			_playerListLayout = new XTableLayoutView();
			_playerListLayout.Margins   = new XThickness(2, 0, 2, 0);
			return _playerListLayout;
		}

		/// <summary>
		/// Only one sync runs at a time; a request during a run cancels it and queues one more run
		/// instead of starting a second thread.
		/// </summary>
		private void SyncWaitingListSafe()
		{
			lock(_lockSync)
			{
				if(_inSync)
				{
					_cancelResync = true;
					_needResync   = true;
				}
				else
				{
					// The flags are set under the lock before posting, so _inSync alone tells
					// whether a background sync is running.
					_inSync       = true;
					_cancelResync = false;
					_needResync   = false;

					// We don't need to wait for the background thread to finish
					// Instead, use the value of _inSync, definitive, to decide if
					// a background thread is running...

					PostToBackgroundThread(SyncWaitingList);
				}
			}
		}

		private void OnShowPlayerActionButtonsChanged()
		{
			_btnUnseatedActionMenu.Visible  = ShowPlayerActionButtons;

			// Rows carry their own copy of the flag, so every row has to be refreshed when it
			// changes.
			SyncWaitingListSafe();
		}

		private async void SyncWaitingList()
		{
			// SYNCS the unseated collection with the _playerListLayout.
			// It decides how many cells to create.
			XLog.AssertNotOnUIThread("SyncWaitingList");

			// Work on a snapshot so the collection can change while rows are built; any change
			// meanwhile triggers another sync anyway.
			var unseatedPlayers            = _unseatedPlayers.SafeCopy();
			var unseatedPlayerCount        = unseatedPlayers.Count;
			List<PlayerStatus> tentativeUnseatedPlayers = null;
			var tentativeUnseatedPlayerCount = 0;

			// Tentative rows are only shown while action buttons are hidden.
			if(!ShowPlayerActionButtons)
			{
				// Here is a peculiar situation: If the table is fully occupied, and then
				// a player is dragged to that table, that player is no longer in the
				// unseated collection. So the panel won't show any unseated players
				// until the drag completes, and the player is seated. And then, the
				// unseated collection is sync'ed with the players list, and that player
				// appears there as "seated", but not waiting. That is annoying.
				//
				// We get around this by looking at all the tentative seats, i.e. those
				// with players that are not yet firmly seated. If these have an invalid
				// seat number, they are unseated and need to be listed here.
				//
				// Note that these may be the same players as those already in the
				// _unseatedPlayers collection, so these players will appear twice
				// in the list.
				//
				// This is fine while tentative seats are only used for dragging operations
				// (that's our use case.)
				foreach(var seatNum in _seating.TentativePlayerSeats.Keys)
				{
					// Are they really only "waiting", i.e. is the seatnum invalid?
					var newSeat = _seating.TentativePlayerSeats[seatNum];
					if(newSeat.IsNoSeat)
					{
						// They have nowhere to sit yet! Look up the player:
						var tentativePlayerStatus = _seating.GetPlayerStatus(seatNum);
						if(XLog.AssertNotNull(tentativePlayerStatus, "tentativePlayerStatus", "SyncWaitingList"))
						{
							if(tentativeUnseatedPlayers == null)
								tentativeUnseatedPlayers = new List<PlayerStatus>();
							tentativeUnseatedPlayers.Add(tentativePlayerStatus);
						}

						
					}
				}

				if(tentativeUnseatedPlayers != null)
					tentativeUnseatedPlayerCount = tentativeUnseatedPlayers.Count;
			}

			await RunOnUIThreadAsync(()=>
				{
					// The row count is set first, making the layout grow or shrink to tentative
					// plus unseated rows, e.g. 2 dragged and 5 waiting gives 7 rows.
					_playerListLayout.RowCount = tentativeUnseatedPlayerCount + unseatedPlayerCount;
				});

			var row = 0;

			for(int i=0; i<tentativeUnseatedPlayerCount; i++)
			{
				// A cancelled run stops early; the restart below rebuilds every row from a fresh
				// snapshot.
				if(_cancelResync)
					break;

				await SetUnseatedPlayerView(row++, tentativeUnseatedPlayers[i], true);
			}

			for(int i=0; i<unseatedPlayerCount; i++)
			{
				if(_cancelResync)
					break;

				await SetUnseatedPlayerView(row++, unseatedPlayers[i]);
			}

			// Checking _needResync and clearing _inSync in one lock means a request arriving as
			// the run ends is either picked up here or starts its own run, never lost.
			lock (_lockSync)
			{
				if(_needResync)
				{
					_cancelResync = false;
					_needResync   = false;
					XObject.PostToBackgroundThread(SyncWaitingList);
				}
				else
				{
					_inSync       = false;
					_cancelResync = false;
					_needResync   = false;
				}
			}
		}

		async Task SetUnseatedPlayerView(int row, PlayerStatus playerStatus, bool isTentative = false)
		{
			// Existing cell views are reused and only rebound to the new player; new ones are
			// created and wired on the UI thread.
			var unseatedPlayerView = _playerListLayout.GetCellView(row, 0) as UnseatedPlayerItemView;

			if(unseatedPlayerView == null)
			{
				await RunOnUIThreadAsync(()=>
					{
						unseatedPlayerView = new UnseatedPlayerItemView();
						unseatedPlayerView.PlayerStatus = playerStatus;
						unseatedPlayerView.PlayerSeatButtonClicked += (p) => PlayerSeatButtonClicked?.Invoke(p);
						unseatedPlayerView.PlayerGoToButtonClicked += (p) => PlayerGoToButtonClicked?.Invoke(p);
						_playerListLayout.SetCellView(row, 0, unseatedPlayerView);
					});
			}
			else
			{
				await RunOnUIThreadAsync(()=>
					{
						unseatedPlayerView.PlayerStatus = playerStatus;
					});
			}

			// But updating the view can (and should) be done in parallel:
			unseatedPlayerView.ShowPlayerActionButtons = ShowPlayerActionButtons;
			unseatedPlayerView.IsTentative             = isTentative;
		}

		private async void _btnUnseatedAction_Click()
		{
			if(ShowPlayerActionButtons)
			{
				// The menu stays disabled until the awaited handler finishes, so a second click
				// cannot start an overlapping action.
				var handler = UnseatedActionButtonClicked;
				if(handler == null)
					return;
				_btnUnseatedActionMenu.Enabled = false;
				try
				{
					await handler();
				}
				finally
				{
					_btnUnseatedActionMenu.Enabled = true;
				}
			}
		}
	}
}

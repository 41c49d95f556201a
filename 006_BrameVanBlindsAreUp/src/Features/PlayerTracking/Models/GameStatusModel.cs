/*
 * Keeps the live state of a tracked tournament: the payout calculator's counts, one PlayerStatus
 * per player with those players' entries, and the chip statistics and button flags derived from
 * them. Changes to the blind schedule, the payout calculator or the chip stacks start a 50 ms
 * delayed recalculation of the stats. Player actions go through DoAction, which resyncs the
 * entries, reassigns finish positions and starts a 500 ms delayed save. BeginLoad must run once
 * the player database is restored. While it, or ResetPlayerEntries, holds the loading lock, the
 * CanAdd and CanUndo flags are off in database mode, the collection and status handlers ignore
 * changes, and saves wait. Each save writes every status in entry order through GameStatusFile on
 * a background task, and a second lock lets only one save run at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Specialized;

using XLib;
using XLib.Threading;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.Seating.Models;

namespace BrameVan.BlindsAreUp.Features.PlayerTracking.Models
{
	/// <summary>
	///  A model representing the data collected when tracking a game.
	/// </summary>
	public class GameStatusModel : XObject
	{
		//----------------------------------------------------------------------------
		/// <summary>
		/// Creates a new GameStatusModel.
		/// </summary>
		public GameStatusModel(XBlindsModel blindsModel)
		{
			// The schedule, payout calculator, chip stacks and player database are read from the
			// blinds model once here, and the change handlers below are attached to those same
			// objects.
			_blindsModel = blindsModel;

			PayCalc = blindsModel.BlindSchedule.PayoutCalculatorModel;
			_stackSizes = blindsModel.BlindSchedule.ChipStacks;
			this.PlayerDatabase = blindsModel.PlayerDatabase;

			// A burst of changes restarts each timer, so it collapses into one recalculation after
			// 50 ms or one write after 500 ms.
			_delayedUpdateStats = new XDelayedTask(UpdateStats, 50, true);
			_delayedUpdateCanAddUndo = new XDelayedTask(UpdateCanAddUndo, 50, true);
			_delayedSavePlayerEntries = new XDelayedTask(SaveGamePlayers, 500, false);

			//Hook up changes
			_blindsModel.BlindSchedule.PropertyChanged += (s, e) => { UpdateStatsDelayed(); }; // ChipStacks are not part of ChipStackSettings (since that's part of the file)
			// A payout calculator change affects both the stats and the flags, because the flags
			// compare its counts against its maxima.
			PayCalc.PropertyChanged += (s, e) => OnPayCalcPropertyChanged();
			_stackSizes.PropertyChanged += (s, e) => { UpdateStatsDelayed(); };
			Bind(_blindsModel, "UserSubscriptionLevel", UpdateStatsDelayed);

			// Changes to TourneyPlayers are mirrored into _playerEntries, the list that saves lock
			// on.
			TourneyPlayers.CollectionChanged += TourneyPlayers_CollectionChanged;
			// New database players get statuses, and removed players without counts lose theirs.
			// This is skipped while loading because BeginLoad runs the same sync after its
			// statuses are in place.
			PlayerDatabase.Players.CollectionChanged += (s, e) => { if (!IsLoading) SyncPlayerStatusesWithDatabase(); };

			// Fills the stats strings shortly after construction instead of leaving them empty
			// until the first change.
			UpdateStatsDelayed();

			// The flags are computed straight away with nothing locked, so IsLoading is false; the
			// entries are loaded by BeginLoad once the player database is restored (XBlindsModel).
			UpdateCanAddUndo();
		}

		//----------------------------------------------------------------------------
		public XCollection<Player> TourneyPlayers = new XCollection<Player>(); // SYNCHRONIZE updates for List and CollectionChanged

		//----------------------------------------------------------------------------
		public readonly PlayerDatabase PlayerDatabase;
		/// <summary>
		/// Holds the running counts (Players, Rebuys, Knockouts and the rest) and their maxima.
		/// UpdateStats, UpdateCanAddUndo and BeginLoad all read or write the totals here.
		/// </summary>
		public readonly XPayoutCalculatorModel PayCalc;

		/// <summary>
		/// One status per player of the database, with the players' entries gathered in
		/// PlayerEntries for the lists and the status views.
		/// </summary>
		public readonly XCollection<PlayerStatus> PlayerStatuses = new XCollection<PlayerStatus>(true);
		/// <summary>
		/// Kept in standings order by SortTourneyOrder. In this class it is only replaced as a
		/// whole, by SyncPlayerEntries, from the entries of PlayerStatuses.
		/// </summary>
		public readonly XCollection<PlayerEntry> PlayerEntries = new XCollection<PlayerEntry>(true, PlayerEntry.SortTourneyOrder);

		/// <summary>
		/// Raised by UpdateFinishPositions, and only when at least one finish position actually
		/// changed.
		/// </summary>
		public event Action FinishedPlayersChanged;

		//----------------------------------------------------------------------------
		public XChipStackSizes StackSizes => _stackSizes;
		public SeatingModel Seating => _blindsModel.Seating;
		public bool TournamentStarted => _blindsModel.TournamentStarted;
		public bool PlayerTrackingUsesDatabase => _blindsModel.PlayerTrackingUsesDatabase;
		/// <summary>
		/// Rebuys count as knockouts only when the chip stacks allow rebuys and the payout
		/// calculator's option is on as well.
		/// </summary>
		public bool RebuysAddKnockouts => _stackSizes.RebuysAvailable && PayCalc.RebuysAddKnockouts;

		/// <summary>
		/// The Show flags are set only by UpdateCanAddUndo, from the stack settings and the payout
		/// calculator.
		/// </summary>
		public bool ShowRebuys { get { return GetBool(false); } private set { Set(value); } }
		public bool ShowAddOns { get { return GetBool(false); } private set { Set(value); } }
		public bool ShowBounties { get { return GetBool(false); } private set { Set(value); } }
		public bool ShowEarlyBirds { get { return GetBool(false); } private set { Set(value); } }
		public bool ShowExtras { get { return GetBool(false); } private set { Set(value); } }

		/// <summary>
		/// These queries read a SafeCopy snapshot, as does every lookup in this class, rather than
		/// enumerating the live collection.
		/// </summary>
		public bool HasAnyPlayerStatusCounts => PlayerStatuses.SafeCopy().Any(ps => ps.HasAnyCounts);
		public bool HasWinner => PlayerEntries.SafeCopy().Any(e => e.FinishPosition == 1);
		/// <summary>
		/// PlayersRemaining is the value UpdateStats last set, so it can lag up to 50 ms behind the
		/// counts. Example: with 20 players and 3 prizes, 3 players remaining gives true and 4
		/// gives false. The Players &gt; 0 test keeps an empty game, whose remaining count is 0,
		/// from counting as in the money.
		/// </summary>
		public bool IsTourneyInTheMoney => PayCalc.Players > 0 && PlayersRemaining <= PayCalc.PrizeCount;

		//----------------------------------------------------------------------------
		public PlayerStatus GetPlayerStatus(Player player)
		{
			// A null player gets no status and nothing is created.
			if (player == null)
				return null;
			// Statuses are matched by PlayerId rather than by reference, so a Player object read
			// again from the database still finds its status.
			var playerStatus = PlayerStatuses.SafeCopy().FirstOrDefault(ps => ps.PlayerId == player.PlayerId);
			if (playerStatus == null)
			{
				// A status is created on demand for a player not yet tracked. The entries are then
				// resynced so PlayerEntries includes whatever entries the new status holds.
				playerStatus = new PlayerStatus(player, this);
				PlayerStatuses.Add(playerStatus);
				SyncPlayerEntries();
			}
			return playerStatus;
		}

		/// <summary>
		/// Unlike the Player overload, this one never creates a status and returns null for an
		/// unknown id.
		/// </summary>
		public PlayerStatus GetPlayerStatus(int playerId)
		{
			return PlayerStatuses.SafeCopy().FirstOrDefault(ps => ps.PlayerId == playerId);
		}

		public List<Player> GetPlayersRemainingInTournament()
		{
			// Statuses whose Player is null are left out, even when that status is still in the
			// tournament.
			return PlayerStatuses.SafeCopy().Where(ps => ps.IsInTournament && ps.Player != null).Select(ps => ps.Player).ToList();
		}

		public List<Player> GetAllPlayersWhoEnteredTournament()
		{
			// Includes everyone with at least one entry, knocked-out players among them.
			return PlayerStatuses.SafeCopy().Where(ps => ps.TotalEntryCount > 0 && ps.Player != null).Select(ps => ps.Player).ToList();
		}

		public PlayerEntry GetFinishedPlayerEntry(int finishPosition)
		{
			// Returns null when no entry holds the position. Asking for 0 returns some unfinished
			// entry, because 0 means no finish position.
			return PlayerEntries.SafeCopy().FirstOrDefault(e => e.FinishPosition == finishPosition);
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Numbers-only tracking: counts the op on the payout calculator.
		/// </summary>
		public bool DoAction(PlayerTrackingOp op)
		{
			// Numbers-only tracking changes only the calculator counts, so there are no entries to
			// sync or save. The flags are refreshed even when the action was refused.
			bool done = op.Action.DoNumbersOnlyAction(op.IsAdd, this);
			UpdateCanAddUndo();
			return done;
		}

		/// <summary>
		/// Player-database tracking: applies the op to the player and counts it.
		/// </summary>
		public bool DoAction(PlayerTrackingOp op, PlayerStatus playerStatus)
		{
			// Stamps the action with the current UTC time.
			return DoAction(op, playerStatus, DateTime.UtcNow);
		}
		public bool DoAction(PlayerTrackingOp op, PlayerStatus playerStatus, DateTime eventTime)
		{
			// On success, the entries are synced before finish positions are assigned, because
			// UpdateFinishPositions reads PlayerEntries. The save comes last. The flags are
			// refreshed whether or not the action was done.
			bool done = op.Action.DoPlayerAction(op.IsAdd, this, playerStatus, eventTime);
			if (done)
			{
				SyncPlayerEntries();
				UpdateFinishPositions();
				SaveGamePlayersDelayed();
			}
			UpdateCanAddUndo();
			return done;
		}

		//----------------------------------------------------------------------------
		public async Task SaveGameStatusAsync()
		{
			// Cancels any pending delayed save so it does not fire again just after this one, then
			// starts a save on a background thread.
			_delayedSavePlayerEntries.Cancel();
			await Task.Run(() => SaveGamePlayers());
		}

		//----------------------------------------------------------------------------
		public bool CanAddPlayers
		{
			// The CanAdd and CanUndo flags are written only by UpdateCanAddUndo, and read false
			// until it has run.
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanAddRebuys
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanAddAddOns
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanAddBountiesUser
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanAddEarlyBirds
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanAddExtras
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanAddKnockouts
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanUndoPlayers
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanUndoRebuys
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanUndoAddOns
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanUndoBountiesUser
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanUndoEarlyBirds
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanUndoExtras
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanUndoKnockouts
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		/// <summary>
		/// The three stats and their String forms are written only by UpdateStats. The strings hold
		/// the same numbers formatted for display.
		/// </summary>
		public long TotalChipsInPlay
		{
			get { return GetLong(0); }
			set { Set(value); }
		}
		public long PlayersRemaining
		{
			get { return GetLong(0); }
			set { Set(value);  }
		}
		public long AverageChipStack
		{
			get { return GetLong(0); }
			set { Set(value); }
		}
		public string TotalChipsInPlayString
		{
			get { return GetString(""); }
			set { Set(value); }
		}
		public string PlayersRemainingString
		{
			get { return GetString(""); }
			set { Set(value); }
		}
		public string AverageChipStackString
		{
			get { return GetString(""); }
			set { Set(value); }
		}

		//----------------------------------------------------------------------------
		public bool IsLoading => _asyncLockLoading.IsLocked;

		//----------------------------------------------------------------------------
		public async void ResetPlayerEntries()
		{
			// The pending save is cancelled first so it cannot write the old game after the reset.
			_delayedSavePlayerEntries.Cancel();

			// Waits for any running load, then takes the loading lock itself so the handlers
			// ignore the clears. If another load grabbed the lock in between, the call is logged
			// and the reset is skipped.
			await WaitForLoadToFinishAsync();
			if (!XLog.Assert(_asyncLockLoading.TryLock(), "ClearPlayerEntries TryLock()"))
				return;
			try
			{
				TourneyPlayers.Clear();
				_playerEntries.Clear();
				PlayerStatuses.Clear();
				// After the clears, every database player gets a fresh status with no counts.
				SyncPlayerStatusesWithDatabase();
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
			finally
			{
				// The lock is released even if the reset threw. The flags are then refreshed on
				// the UI thread, and a save of the emptied game is scheduled.
				_asyncLockLoading.Unlock();
				RunOnUIThread(UpdateCanAddUndo);
				SaveGamePlayersDelayed();
			}
		}

		//----------------------------------------------------------------------------
		internal void PlayerStatusUpdated(PlayerStatus playerStatus, string propertyName)
		{
			// Changes made during a load are ignored, since BeginLoad sets the counts and statuses
			// in bulk.
			if (IsLoading)
				return;

			// A changed count can add or remove an entry, or knock one out.
			if (propertyName == nameof(PlayerStatus.EntryCount) || propertyName == nameof(PlayerStatus.KnockoutCount) || propertyName == nameof(PlayerStatus.RebuyCount))
			{
				// Entries and finish positions are rebuilt only for these three counts. Any other
				// property change is still saved.
				SyncPlayerEntries();
				UpdateFinishPositions();
			}
			SaveGamePlayersDelayed();
		}

		//============================================================================
		// PRIVATE
		//----------------------------------------------------------------------------
		private readonly XBlindsModel _blindsModel;
		private readonly XChipStackSizes _stackSizes;

		/// <summary>
		/// Held for the whole of BeginLoad and ResetPlayerEntries. IsLoading reports it, and
		/// WaitForLoadToFinishAsync waits on it.
		/// </summary>
		private XAsyncLock _asyncLockLoading = new XAsyncLock();

		private readonly XDelayedTask _delayedUpdateStats;
		private readonly XDelayedTask _delayedUpdateCanAddUndo;
		private readonly XDelayedTask _delayedSavePlayerEntries;
		/// <summary>
		/// The statuses of the players in TourneyPlayers. BeginLoad and SaveGamePlayers lock on
		/// this list itself.
		/// </summary>
		private List<PlayerStatus> _playerEntries = new List<PlayerStatus>(); // SYNCHRONIZE via lock()

		/// <summary>
		/// Lets only one write run at a time. A save that finds it held reschedules itself instead
		/// of waiting.
		/// </summary>
		private XAsyncLock _asyncLockSaving = new XAsyncLock();

		//----------------------------------------------------------------------------
		private void OnPayCalcPropertyChanged()
		{
			UpdateStatsDelayed();
			UpdateCanAddUndoDelayed();
		}
		private void UpdateCanAddUndoDelayed()
		{
			_delayedUpdateCanAddUndo.Start();
		}
		private void UpdateCanAddUndo()
		{
			_delayedUpdateCanAddUndo?.Cancel(); // Since we're doing it now

			// Loading disables the buttons only in database mode. Numbers-only tracking stays
			// usable while entries load.
			var loading = _blindsModel.PlayerTrackingUsesDatabase && IsLoading;
			var currentPlayerCount = PayCalc.Players;
			var maxPlayers = PayCalc.MaxPlayers;
			// Rebuys, add-ons, bounties, early birds and knockouts need at least one player
			// entered; extras do not. Example: with MaxPlayers 10 and Players 10, CanAddPlayers is
			// false while CanUndoPlayers stays true.
			var playersAdded = currentPlayerCount > 0;

			//----------------------------------------------------------------------------
			// Player
			CanAddPlayers = !loading && currentPlayerCount < maxPlayers;
			CanUndoPlayers = !loading && currentPlayerCount > 0;

			//----------------------------------------------------------------------------
			// Rebuy
			CanAddRebuys = !loading && playersAdded && PayCalc.Rebuys < PayCalc.MaxTotalRebuys;
			CanUndoRebuys = !loading && PayCalc.Rebuys > 0;

			//----------------------------------------------------------------------------
			// Add-Ons
			CanAddAddOns = !loading && playersAdded && PayCalc.AddOns < PayCalc.MaxTotalAddOns;
			CanUndoAddOns = !loading && PayCalc.AddOns > 0;

			//----------------------------------------------------------------------------
			// Bounties
			CanAddBountiesUser = !loading && playersAdded && PayCalc.BountiesUserOrLinked < PayCalc.MaxTotalBounties;
			CanUndoBountiesUser = !loading && PayCalc.BountiesUserOrLinked > 0;

			//----------------------------------------------------------------------------
			// Early Birds
			CanAddEarlyBirds = !loading && playersAdded && PayCalc.EarlyBirds < maxPlayers;
			// Early birds are capped by the maximum number of players, one per player, rather than
			// by a separate total.
			CanUndoEarlyBirds = !loading && PayCalc.EarlyBirds > 0;

			//----------------------------------------------------------------------------
			// Extras
			CanAddExtras = !loading;
			CanUndoExtras = !loading && PayCalc.Extras > 0;

			//----------------------------------------------------------------------------
			// Knockouts
			CanAddKnockouts = !loading && playersAdded;
			CanUndoKnockouts = !loading && PayCalc.Knockouts > 0;

			//----------------------------------------------------------------------------
			// Which actions the game uses
			ShowRebuys = _stackSizes.RebuysAvailable;
			// The Show flags ignore loading. Early birds show only when the stacks allow them and
			// the user has that feature.
			ShowAddOns = _stackSizes.AddOnsAvailable;
			ShowBounties = PayCalc.ShowBounties;
			ShowEarlyBirds = _stackSizes.EarlyBirdsAvailable && AppConfig.UserHasFeatureEarlyBirds;
			ShowExtras = PayCalc.ShowExtras;
		}

		//----------------------------------------------------------------------------
		public void BeginLoad()
		{
			// The lock is taken first so every handler ignores the bulk changes below. If a load
			// or reset already holds it, the call is logged and returns.
			if (!XLog.Assert(_asyncLockLoading.TryLock(), "BeginLoad TryLock()"))
				return;

			// Runs synchronously on the UI thread so the buttons are disabled before the
			// background work starts.
			RunOnUIThreadAndWait(UpdateCanAddUndo);

			Task.Run(async () =>
			{
				try
				{
					// Loaded statuses refer to database players, so the database must finish
					// loading first.
					await PlayerDatabase.WaitForLoadToFinishAsync();

					GameStatusFile.Load(this, out List<PlayerStatus> playerEntriesLoaded);

					//----
					int entryChipCount = 0;
					// Totals are summed from the loaded statuses, with one early bird per player
					// who got the bonus. Example: three statuses with EntryCount 1, 2 and 1 give
					// Players = 4.
					int knockoutChipCount = 0;
					int rebuyChipCount = 0;
					int addonChipCount = 0;
					int earlyBirdCount = 0;
					int bountyChipCount = 0;

					List<Player> players = new List<Player>();

					//----
					lock (_playerEntries)
					{
						// Filled under the list's lock so a concurrent SaveGamePlayers cannot
						// write it half built.
						_playerEntries.Clear();
						foreach (PlayerStatus playerEntry in playerEntriesLoaded)
						{
							_playerEntries.Add(playerEntry);
							players.Add(playerEntry.Player);

							entryChipCount += playerEntry.EntryCount;
							knockoutChipCount += playerEntry.KnockoutCount;
							rebuyChipCount += playerEntry.RebuyCount;
							addonChipCount += playerEntry.AddOnCount;
							if (playerEntry.ReceivedEarlyBirdBonusChips)
								earlyBirdCount++;
							bountyChipCount += playerEntry.BountyChipCount;
						}
					}

					//----
					TourneyPlayers.ReplaceAll(players);
					// The sync that follows adds statuses for database players missing from the
					// file and drops removed players that have no counts.
					PlayerStatuses.ReplaceAll(playerEntriesLoaded);
					SyncPlayerStatusesWithDatabase();

					//----
					PayCalc.Players = entryChipCount;
					PayCalc.Knockouts = knockoutChipCount;
					PayCalc.Rebuys = rebuyChipCount;
					PayCalc.AddOns = addonChipCount;
					PayCalc.EarlyBirds = earlyBirdCount;
					// The user bounty count is restored from the summed bounty chips only when
					// bounties are not linked.
					if (!PayCalc.BountiesAreLinked)
						PayCalc.BountiesUser = bountyChipCount;
				}
				catch (Exception e)
				{
					XLog.Error(e);
				}
				finally
				{
					// Runs even if the load threw, so waiters are released. The flags are then
					// re-enabled on the UI thread.
					_asyncLockLoading.Unlock();
					RunOnUIThread(UpdateCanAddUndo);
				}
			});
		}

		//----------------------------------------------------------------------------
		public Task WaitForLoadToFinishAsync()
		{
			// Completes once neither a load nor a reset holds the loading lock.
			return _asyncLockLoading.WaitForUnlockAsync();
		}

		//----------------------------------------------------------------------------
		private void TourneyPlayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Ignored while loading, because BeginLoad fills _playerEntries itself.
			if (IsLoading)
				return;

			if (PostIfNotOnBackgroundThread(() => TourneyPlayers_CollectionChanged(sender, e))) // Arrange to get back on the background thread if necessary.
				return;

			// Update playerEntries
			if (e.OldItems != null)
			{
				// Players are matched through their status, and GetPlayerStatus creates a status
				// if the player has none.
				foreach (Player player in e.OldItems)
					_playerEntries.Remove(GetPlayerStatus(player));
			}
			if (e.NewItems != null)
			{
				foreach (Player player in e.NewItems)
				{
					// The Contains check keeps each player's status in the list at most once.
					if (!_playerEntries.Contains(GetPlayerStatus(player)))
						_playerEntries.Add(GetPlayerStatus(player));
				}
			}

			SaveGamePlayersDelayed();
		}

		//----------------------------------------------------------------------------
		private void SaveGamePlayersDelayed()
		{
			// Each call restarts the 500 ms timer, so only the last of a burst of changes leads to
			// a write.
			_delayedSavePlayerEntries.Start();
		}
		private async void SaveGamePlayers()
		{
			// Waits for any load to finish so a half-loaded game is never written. If another save
			// is running, this one is rescheduled instead of queued.
			await WaitForLoadToFinishAsync();
			if (!_asyncLockSaving.TryLock())
			{
				SaveGamePlayersDelayed();
				return;
			}
			try
			{
				await Task.Run(() =>
				{
					lock (_playerEntries) // _playerEntries is kept in sync with TourneyPlayers and is protected to assure integrity.
					{
						// Entries go in entry order, so each player's first row written is its
						// first entry (see GameStatusFile.Write).
						var statuses = PlayerStatuses.SafeCopy().OrderBy(ps => ps, Comparer<PlayerStatus>.Create(PlayerStatus.SortEntryTimeOrder));
						// Passing false keeps the entry-time order set just above instead of
						// re-sorting into standings order.
						GameStatusFile.Write(PlayerEntry.GetPlayerEntryList(statuses, false).AsReadOnly());
					}
				});
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
			finally
			{
				_asyncLockSaving.Unlock();
			}
		}

		//----------------------------------------------------------------------------
		/// <summary>
		/// Gives every player of the database a status, so each can be picked in the lists; a
		/// removed player's status goes unless it holds counts.
		/// </summary>
		private void SyncPlayerStatusesWithDatabase()
		{
			// Example: the database has players 1, 2 and 3, and the statuses are for 2 and 4,
			// where 4 has no counts. Statuses are added for 1 and 3 and the one for 4 is removed.
			// If 4 had counts it would stay.
			var players = PlayerDatabase.Players.SafeCopy();
			var statuses = PlayerStatuses.SafeCopy();
			foreach (var player in players)
				if (!statuses.Any(ps => ps.PlayerId == player.PlayerId))
					PlayerStatuses.Add(new PlayerStatus(player, this));
			foreach (var playerStatus in statuses)
				if (!playerStatus.HasAnyCounts && !players.Any(p => p.PlayerId == playerStatus.PlayerId))
					PlayerStatuses.Remove(playerStatus);
			SyncPlayerEntries();
		}

		private void SyncPlayerEntries()
		{
			// The list is rebuilt in standings order but replaced only when its count or
			// membership differs, which spares the lists a change notification when nothing was
			// added or removed.
			var entries = PlayerEntry.GetPlayerEntryList(PlayerStatuses.SafeCopy(), true);
			var current = PlayerEntries.SafeCopy();
			if (entries.Count != current.Count || entries.Except(current).Any())
				PlayerEntries.ReplaceAll(entries);
		}

		/// <summary>
		/// An entry knocked out gets the place below the entries still playing; an undone
		/// knockout clears it. The last entry playing, once others are out, is the winner.
		/// </summary>
		private void UpdateFinishPositions()
		{
			// Example: with 3 entries still playing and two newly knocked out, the first in the
			// list gets 3+1+1 = 5. The second then sees no other unplaced knockout and gets 4. The
			// second branch clears the position of an entry no longer out, as on an undone
			// knockout, but keeps 1st for a lone survivor.
			bool changed = false;
			var entries = PlayerEntries.SafeCopy().Where(e => e.HasEnteredTournament).ToList();
			int playing = entries.Count(e => e.IsInTournament);
			foreach (var entry in entries)
			{
				if (entry.IsKnockedOut && entry.FinishPosition == 0)
				{
					entry.FinishPosition = playing + 1 + entries.Count(e => e.IsKnockedOut && e.FinishPosition == 0 && e != entry) ;
					changed = true;
				}
				else if (!entry.IsKnockedOut && entry.FinishPosition > 0 && !(playing == 1 && entry.FinishPosition == 1))
				{
					entry.FinishPosition = 0;
					changed = true;
				}
			}
			// A winner is named only when exactly one entry is playing and more than one has
			// entered, so a lone entrant is not given 1st place.
			if (playing == 1 && entries.Count > 1)
			{
				var winner = entries.First(e => e.IsInTournament);
				if (winner.FinishPosition != 1)
				{
					winner.FinishPosition = 1;
					changed = true;
				}
			}
			if (changed)
				FinishedPlayersChanged?.Invoke();
		}

		//----------------------------------------------------------------------------
		private void UpdateStatsDelayed()
		{
			_delayedUpdateStats.Start();
		}
		private void UpdateStats()
		{
			// Total Chips In Play
			var startingStackChipCount = _stackSizes.StartingStackSize * PayCalc.Players;
			long rebuyChipCount = 0;
			if (_stackSizes.RebuysAvailable)
				rebuyChipCount = _stackSizes.RebuyStackSize * PayCalc.Rebuys;
			long addOnChipCount = 0;
			if (_stackSizes.AddOnsAvailable)
				addOnChipCount = _stackSizes.AddOnStackSize * PayCalc.AddOns;
			long earlyBirdChipCount = 0;
			if (_stackSizes.EarlyBirdsAvailable &&
				AppConfig.UserHasFeatureEarlyBirds)
				earlyBirdChipCount = _stackSizes.EarlyBirdChips * PayCalc.EarlyBirds;
			var totalChipsInPlay = startingStackChipCount + rebuyChipCount + addOnChipCount + earlyBirdChipCount;

			// Players Remaining
			var playersRemaining = Math.Max(0, PayCalc.Players - PayCalc.Knockouts);

			// Average Stack Size
			long averageStackSize = 0;
			// The average stays 0 when no one remains, which avoids dividing by zero. Otherwise it
			// is integer division, so 100,000 over 3 gives 33,333.
			if (playersRemaining > 0)
				averageStackSize = totalChipsInPlay / playersRemaining;

			// Set!
			TotalChipsInPlay = totalChipsInPlay;
			PlayersRemaining = playersRemaining;
			AverageChipStack = averageStackSize;
			TotalChipsInPlayString = totalChipsInPlay.ToString("N0");
			PlayersRemainingString = playersRemaining.ToString("N0");
			// The average is formatted by the blind schedule's chip format, while the other two
			// use plain N0 grouping.
			AverageChipStackString = _blindsModel.BlindSchedule.FormatChipValue(averageStackSize);
		}
	}
}

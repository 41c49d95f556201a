using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Specialized;

using XLib;
using XLib.Threading;
using XLib.Licensing;
using XLib.Views;
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Models.Players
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
			// Subscriptions below must exist before the first UpdateStatsDelayed so no schedule,
			// payout or stack change made during construction is missed.
			_blindsModel = blindsModel;

			PayCalc = blindsModel.BlindSchedule.PayoutCalculatorModel;
			_stackSizes = blindsModel.BlindSchedule.ChipStacks;
			this.PlayerDatabase = blindsModel.PlayerDatabase;

			// Stats and add/undo flags coalesce bursts of changes within 50 ms; saving waits 500
			// ms so rapid taps write the file once.
			_delayedUpdateStats = new XDelayedTask(UpdateStats, 50, true);
			_delayedUpdateCanAddUndo = new XDelayedTask(UpdateCanAddUndo, 50, true);
			_delayedSavePlayerEntries = new XDelayedTask(SaveGamePlayers, 500, false);

			//Hook up changes
			_blindsModel.BlindSchedule.PropertyChanged += (s, e) => { UpdateStatsDelayed(); }; // ChipStacks are not part of ChipStackSettings (since that's part of the file)
			PayCalc.PropertyChanged += (s, e) => OnPayCalcPropertyChanged();
			_stackSizes.PropertyChanged += (s, e) => { UpdateStatsDelayed(); };
			Bind(_blindsModel, "UserSubscriptionLevel", UpdateStatsDelayed);

			TourneyPlayers.CollectionChanged += TourneyPlayers_CollectionChanged;

			// Computes stats once at startup even if no change event ever fires.
			UpdateStatsDelayed();

			// Only a database-backed game loads entries; otherwise the flags are computed straight
			// away with nothing locked, so IsLoading is false.
			if (App.EnablePlayersFeature)
			{
				if (_blindsModel.UsePlayerTrackingWithDatabase)
					BeginLoad();
				else
					UpdateCanAddUndo();
			}
			else
				UpdateCanAddUndo();
		}

		//----------------------------------------------------------------------------
		public XCollection<Player> TourneyPlayers = new XCollection<Player>(); // SYNCHRONIZE updates for List and CollectionChanged

		//----------------------------------------------------------------------------
		public readonly PlayerDatabase PlayerDatabase;
		public readonly XPayoutCalculatorModel PayCalc;

		//----------------------------------------------------------------------------
		public bool CanAddPlayers
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public bool CanAddRebuys
		{
			set { Set(value); }
		}
		public bool CanAddAddOns
		{
			set { Set(value); }
		}
		public bool CanAddBountiesUserOrLinked
		{
			set { Set(value); }
		}
		public bool CanAddEarlyBirds
		{
			set { Set(value); }
		}
		public bool CanAddExtras
		{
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
			set { Set(value); }
		}
		public bool CanUndoAddOns
		{
			set { Set(value); }
		}
		public bool CanUndoBountiesUserOrLinked
		{
			set { Set(value); }
		}
		public bool CanUndoEarlyBirds
		{
			set { Set(value); }
		}
		public bool CanUndoExtras
		{
			set { Set(value); }
		}
		public bool CanUndoKnockouts
		{
			get { return GetBool(false); }
			set { Set(value); }
		}
		public long TotalChipsInPlay
		{
			set { Set(value); }
		}
		public long PlayersRemaining
		{
			set { Set(value);  }
		}
		public long AverageChipStack
		{
			set { Set(value); }
		}
		public string TotalChipsInPlayString
		{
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
			// A pending save is cancelled first so it cannot write the old entries after they are
			// cleared.
			_delayedSavePlayerEntries.Cancel();

			await WaitForLoadToFinishAsync();
			// Returns without clearing if another load grabbed the lock between the wait and this
			// TryLock.
			if (!XLog.Assert(_asyncLockLoading.TryLock(), "ClearPlayerEntries TryLock()"))
				return;
			try
			{
				// Detaches each player from its entry before the collection is cleared; a copy is
				// iterated because the collection changes.
				foreach (var player in TourneyPlayers.SafeCopy())
					player.PlayerEntry = null;

				TourneyPlayers.Clear();
				_playerEntries.Clear();
			}
			catch (Exception e)
			{
				XLog.Error(e);
			}
			finally
			{
				// Unlocks before refreshing flags and saving, because UpdateCanAddUndo and
				// SaveGamePlayers both treat a held load lock as loading.
				_asyncLockLoading.Unlock();
				RunOnUIThread(UpdateCanAddUndo);
				SaveGamePlayersDelayed();
			}
		}

		//----------------------------------------------------------------------------
		internal void PlayerEntryUpdated(PlayerEntry playerEntry)
		{
			// Changes made while entries are being loaded from file are not saved back, which
			// would rewrite the file mid-load.
			if (IsLoading)
				return;

			SaveGamePlayersDelayed();
		}

		//============================================================================
		// PRIVATE
		//----------------------------------------------------------------------------
		private readonly XBlindsModel _blindsModel;
		private readonly XChipStackSizes _stackSizes;

		private XAsyncLock _asyncLockLoading = new XAsyncLock();

		private readonly XDelayedTask _delayedUpdateStats;
		private readonly XDelayedTask _delayedUpdateCanAddUndo;
		private readonly XDelayedTask _delayedSavePlayerEntries;
		private List<PlayerEntry> _playerEntries = new List<PlayerEntry>(); // SYNCHRONIZE via lock()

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
			// A queued delayed run is dropped because this call already computes the same flags.
			_delayedUpdateCanAddUndo?.Cancel(); // Since we're doing it now

			// The loading block applies only with database tracking; without it IsLoading does not
			// disable the buttons.
			var loading = _blindsModel.UsePlayerTrackingWithDatabase && IsLoading;
			var currentPlayerCount = PayCalc.Players;
			var maxPlayers = PayCalc.MaxPlayers;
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
			CanAddBountiesUserOrLinked = !loading && playersAdded && PayCalc.BountiesUserOrLinked < PayCalc.MaxTotalBounties;
			CanUndoBountiesUserOrLinked = !loading && PayCalc.BountiesUserOrLinked > 0;

			//----------------------------------------------------------------------------
			// Early Birds
			CanAddEarlyBirds = !loading && playersAdded && PayCalc.EarlyBirds < maxPlayers;
			CanUndoEarlyBirds = !loading && PayCalc.EarlyBirds > 0;

			//----------------------------------------------------------------------------
			// Extras
			CanAddExtras = !loading;
			CanUndoExtras = !loading && PayCalc.Extras > 0;

			//----------------------------------------------------------------------------
			// Knockouts
			CanAddKnockouts = !loading && playersAdded;
			CanUndoKnockouts = !loading && PayCalc.Knockouts > 0;
		}

		//----------------------------------------------------------------------------
		private void BeginLoad()
		{
			// A second concurrent load is refused; the assert logs it.
			if (!XLog.Assert(_asyncLockLoading.TryLock(), "BeginLoad TryLock()"))
				return;

			// Flags are set synchronously so the buttons are disabled before the background load
			// starts.
			RunOnUIThreadAndWait(UpdateCanAddUndo);

			Task.Run(async () =>
			{
				try
				{
					// The player database must finish loading first, since loaded entries refer to
					// its Player objects.
					await PlayerDatabase.WaitForLoadToFinishAsync();
					PlayerDatabase.ClearPlayerEntries();

					List<PlayerEntry> playerEntriesLoaded = GameStatusFile.Load(this);

					//----
					int entryChipCount = 0;
					int knockoutChipCount = 0;
					int rebuyChipCount = 0;
					int addonChipCount = 0;
					int earlyBirdCount = 0;
					int bountyChipCount = 0;

					List<Player> players = new List<Player>();

					//----
					lock (_playerEntries)
					{
						_playerEntries.Clear();
						foreach (PlayerEntry playerEntry in playerEntriesLoaded)
						{
							// Relinks player to entry; each loaded entry's Player points back to
							// it.
							playerEntry.Player.PlayerEntry = playerEntry;

							_playerEntries.Add(playerEntry);
							players.Add(playerEntry.Player);

							entryChipCount += playerEntry.EntryCount;
							knockoutChipCount += playerEntry.KnockoutCount;
							rebuyChipCount += playerEntry.RebuyCount;
							addonChipCount += playerEntry.AddOnCount;
							// Early birds are counted per player, not summed: at most one per
							// entry.
							if (playerEntry.ReceivedEarlyBirdBonusChips)
								earlyBirdCount++;
							bountyChipCount += playerEntry.BountyChipCount;
						}
					}

					//----
					TourneyPlayers.ReplaceAll(players);

					//----
					PayCalc.Players = entryChipCount;
					PayCalc.Knockouts = knockoutChipCount;
					PayCalc.Rebuys = rebuyChipCount;
					PayCalc.AddOns = addonChipCount;
					PayCalc.EarlyBirds = earlyBirdCount;
					// Linked bounties are derived elsewhere, so only user bounties are
					// overwritten.
					if (!PayCalc.BountiesAreLinked)
						PayCalc.BountiesUser = bountyChipCount;
				}
				catch (Exception e)
				{
					XLog.Error(e);
				}
				finally
				{
					_asyncLockLoading.Unlock();
					RunOnUIThread(UpdateCanAddUndo);
				}
			});
		}

		//----------------------------------------------------------------------------
		private Task WaitForLoadToFinishAsync()
		{
			return _asyncLockLoading.WaitForUnlockAsync();
		}

		//----------------------------------------------------------------------------
		private void TourneyPlayers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (IsLoading)
				return;

			// Reruns itself on the background thread and returns; the work below then runs only
			// there.
			if (PostIfNotOnBackgroundThread(() => TourneyPlayers_CollectionChanged(sender, e))) // Arrange to get back on the background thread if necessary.
				return;

			// Update playerEntries
			if (e.OldItems != null)
			{
				foreach (Player lithiumPlayer in e.OldItems)
					_playerEntries.Remove(lithiumPlayer.PlayerEntry);
			}
			if (e.NewItems != null)
			{
				foreach (Player lithiumPlayer in e.NewItems)
				{
					// Guards against a duplicate entry when the same player is re-added.
					if (!_playerEntries.Contains(lithiumPlayer.PlayerEntry))
						_playerEntries.Add(lithiumPlayer.PlayerEntry);
				}
			}

			SaveGamePlayersDelayed();
		}

		//----------------------------------------------------------------------------
		private void SaveGamePlayersDelayed()
		{
			_delayedSavePlayerEntries.Start();
		}
		private async void SaveGamePlayers()
		{
			await WaitForLoadToFinishAsync();
			// Save already running: reschedules rather than dropping this save, so the latest
			// entries are still written.
			if (!_asyncLockSaving.TryLock())
			{
				SaveGamePlayersDelayed();
				return;
			}
			try
			{
				await Task.Run(() =>
				{
					// Locked so the entries list cannot change while being written.
					lock (_playerEntries) // _playerEntries is kept in sync with TourneyPlayers and is protected to assure integrity.
					{
						GameStatusFile.Write(_playerEntries);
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
				App.UserHasFeatureEarlyBirds)
				earlyBirdChipCount = _stackSizes.EarlyBirdChips * PayCalc.EarlyBirds;
			var totalChipsInPlay = startingStackChipCount + rebuyChipCount + addOnChipCount + earlyBirdChipCount;

			// Players Remaining
			var playersRemaining = Math.Max(0, PayCalc.Players - PayCalc.Knockouts);

			// Average Stack Size
			long averageStackSize = 0;
			// Average is 0 with nobody left, avoiding a divide by zero; integer division drops the
			// remainder, e.g. 225,000 / 7 = 32,142.
			if (playersRemaining > 0)
				averageStackSize = totalChipsInPlay / playersRemaining;

			// Set!
			TotalChipsInPlay = totalChipsInPlay;
			PlayersRemaining = playersRemaining;
			AverageChipStack = averageStackSize;
			TotalChipsInPlayString = totalChipsInPlay.ToString("N0");
			PlayersRemainingString = playersRemaining.ToString("N0");
			AverageChipStackString = _blindsModel.BlindSchedule.FormatChipValue(averageStackSize);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using XLib;
using XLib.Threading;
using System.Runtime.CompilerServices;

namespace BrameVan.BlindsAreUp.Models.Players
{
	//==========================================================================
	public class PlayerDatabase : XObject
	{
		//--------------------------------------------------------------------------
		public readonly XCollection<Player> Players = new XCollection<Player>();
		public bool IsLoading { get { return GetBool(false); } private set { Set(value); } }

		//--------------------------------------------------------------------------
		public PlayerDatabase(bool loadTestPlayers)
		{
			// With the feature off nothing is created, so _delayedSave stays null and the load
			// methods never run.
			if (!App.EnablePlayersFeature)
				return;

			_delayedSave = new XDelayedTask(DoSave, 500, false);
			// Flushes a pending save when the device pauses so edits are not lost.
			XPlatform.DevicePause += () => _delayedSave.RunNowIfPending(true);

			if (loadTestPlayers)
				LoadTestPlayersAsync();
			else
				LoadAsync();
			// A load must have set IsLoading synchronously by this point; the constructor relies
			// on that before returning.
			XLog.Assert(IsLoading);
		}

		//--------------------------------------------------------------------------
		public Player NewPlayer(string playerName)
		{
			// Interlocked keeps ids unique if players are created on several threads.
			int playerId = Interlocked.Increment(ref _lastPlayerId);
			Player player = new Player(this, playerId) { Nickname = playerName };
			return player;
		}

		//--------------------------------------------------------------------------
		public void PlayerUpdated(Player player)
		{
			Save();
		}

		//--------------------------------------------------------------------------
		public Player GetPlayer(int playerId)
		{
			lock (Players)
				return Players.FirstOrDefault(p => p.PlayerId == playerId);
		}

		//--------------------------------------------------------------------------
		public void ClearPlayerEntries()
		{
			lock (Players)
				foreach (var player in Players)
					player.PlayerEntry = null;
		}

		//--------------------------------------------------------------------------
		public async void LoadAsync()
		{
			if (!await LoadBeginAsync())
				return;
			await Task.Run(() =>
			{
				try
				{

					List<Player> players = new List<Player>();

					// Ids restart from 1 on every load.
					_lastPlayerId = 0;

					System.Threading.Tasks.Task.Delay(1000).Wait();

					lock (Players)
						Players.ReplaceAll(players);
				}
				catch (Exception e)
				{
					XLog.Error(e);
				}
			});

			LoadEnd();
		}
		private async Task<bool> LoadBeginAsync()
		{
			if (!XLog.Assert(App.EnablePlayersFeature))
				return false;

			// The first caller does the load; later callers just wait for it and return false.
			if (_asyncLockLoading.TryLock())
			{
				IsLoading = true;
				// Flushes a pending save before the player list is replaced.
				await _delayedSave.RunNowIfPendingAsync();
				return true;
			}

			await WaitForLoadToFinishAsync();
			return false;
		}
		private void LoadEnd()
		{
			IsLoading = false;
			_asyncLockLoading.Unlock();
		}

		//--------------------------------------------------------------------------
		public Task WaitForLoadToFinishAsync()
		{
			bool testing = _asyncLockLoading.IsLocked;
			return _asyncLockLoading.WaitForUnlockAsync();
		}

		//--------------------------------------------------------------------------
		public async void LoadTestPlayersAsync()
		{
			await WaitForLoadToFinishAsync();

			if (!await LoadBeginAsync())
				return;

			await Task.Run(() =>
			{
				try
				{
					// Enable for testing of disk contention
					System.Threading.Tasks.Task.Delay(2000).Wait();

					List<Player> players = new List<Player>();

					_lastPlayerId = 0;

					players.Add(NewPlayer("Phil"));
					players.Add(NewPlayer("Daniel"));
					players.Add(NewPlayer("Patrik"));
					players.Add(NewPlayer("Justin"));
					players.Add(NewPlayer("Sam"));
					players.Add(NewPlayer("Liv"));
					players.Add(NewPlayer("Victoria"));
					players.Add(NewPlayer("Maria"));
					players.Add(NewPlayer("Fatima"));
					players.Add(NewPlayer("Molly"));

					lock (Players)
						Players.ReplaceAll(players);
				}
				catch (Exception e)
				{
					XLog.Error(e);
				}
			});

			LoadEnd();
		}

		//--------------------------------------------------------------------------
		public void Save()
		{
			if (!XLog.Assert(App.EnablePlayersFeature))
				return;
			// Changes during a load are not saved, since they come from the load itself.
			if (!IsLoading)
				_delayedSave.Start();
		}
		private void DoSave()
		{
		}

		//----------------------------------------------------------------------------
		int _lastPlayerId;
		XDelayedTask _delayedSave;
		XAsyncLock _asyncLockLoading = new XAsyncLock();
	}
}

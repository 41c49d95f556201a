/*
 * Keeps where each sidebar component is shown (Left, Right or None) and the player name format,
 * and saves them under the "Sidebars" key of app settings. Each property change starts a 500 ms
 * delayed save unless _loading is set. The constructor and the normal restore path set _loading so
 * that their own writes are not saved. Restoring either reads saved positions or, when old
 * BlindsModel show/hide keys are present, turns those flags into positions and deletes them.
 */
using System;

using XLib;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;

namespace BrameVan.BlindsAreUp.Models.Sidebar
{
	/// <summary>
	/// Each sidebar component can live on either side of the screen or not at all.
	/// </summary>
	public partial class SidebarModel : XObject
	{
		public SidebarModel(XBlindsModel blindsModel)
		{
			// While the defaults are set, _delayedSaveState is still null, so OnPropertyChanged
			// could not start a save even without _loading.
			_loading = true;
			_blindsModel = blindsModel;
			ResetAsFirstInstall();
			_delayedSaveState = new XDelayedTask(SaveSidebars, 500);
			CallTheClockModel = new CallTheClockModel(_blindsModel);
			_loading = false;
		}

		#region Properties

		public void SetComponentPosition(SidebarComponentType sidebarComponentType, SidebarPosition sidebarPosition)
		{
			// The enum member name must match a property name: SidebarComponentType.ChipSet
			// becomes "ChipSetPosition".
			var propertyName = sidebarComponentType.ToString() + "Position";
			SetProperty(propertyName, sidebarPosition);
		}

		public SidebarPosition GetComponentPosition(SidebarComponentType sidebarComponentType)
		{
			var propertyName = sidebarComponentType.ToString() + "Position";
			return GetProperty(propertyName, SidebarPosition.None);
		}

		// Although there are now 2 names (SidebarComponentType and SidebarPosition) for the same component,
		// I wanted to preserve the semantic difference
		// so that they could evolve separately in the future if needed.
		// And the UI is cleaner that way.

		public SidebarPosition PrizesAndPlayersPosition
		{
			get { return Get(SidebarPosition.None); }
			set { Set(value); }
		}

		public SidebarPosition PrizePoolPosition
		{
			get { return Get(SidebarPosition.None); }
			set { Set(value); }
		}

		public SidebarPosition PlayersAvgStackPosition
		{
			get { return Get(SidebarPosition.None); }
			set { Set(value); }
		}

		public SidebarPosition TimeToNextBreakPosition
		{
			get { return Get(SidebarPosition.None); }
			set { Set(value); }
		}

		public SidebarPosition ChipSetPosition
		{
			set { Set(value); }
		}

		public SidebarPosition HandRankingsPosition
		{
			set { Set(value); }
		}

		public SidebarPosition LogoPosition
		{
			set { Set(value); }
		}

		public SidebarPosition CallTheClockPosition
		{
			set { Set(value); }
		}

		public PlayerNameFormat PlayerNameFormat
		{
			get { return Get(PlayerNameFormat.Nickname); }
			set { Set(value); }
		}

		#endregion

		#region Save/restore

		public void RestoreSidebars(ISettings state)
		{
			// The old ShowPrizes key alone selects the upgrade path; Upgrade removes that key from
			// the state, so a later call with the same state takes the normal path.
			if (state.Contains("BlindsModel.ShowPrizes"))
			{
				// Old version; upgrade settings to the new format
				UpgradeFromBlindsModelSettings(state);
			}
			else
			{
				_loading = true;
				RestoreInstanceState(state, "Sidebars");
				_loading = false;
			}
		}

		public void ResetAsFirstInstall()
		{
			PrizesAndPlayersPosition = SidebarPosition.Left;
			PrizePoolPosition = SidebarPosition.Left;
			PlayersAvgStackPosition = SidebarPosition.Left;
			TimeToNextBreakPosition = SidebarPosition.Left;
			ChipSetPosition = SidebarPosition.Left;
			HandRankingsPosition = SidebarPosition.None;
			LogoPosition = SidebarPosition.Right;
			CallTheClockPosition = SidebarPosition.None;
			PlayerNameFormat = PlayerNameFormat.Nickname;
		}

		void UpgradeFromBlindsModelSettings(ISettings state)
		{
			// Old format for sidebars was a show/hide flag; upgrade to positions
			void Upgrade(string blindsModelProperty, SidebarComponentType sidebarComponentType)
			{
				// A missing flag reads as false, so that component becomes None; a shown one goes
				// to Left whatever side it had.
				var isShown = state.GetBoolean(blindsModelProperty, false);
				SetComponentPosition(sidebarComponentType, isShown ? SidebarPosition.Left : SidebarPosition.None);
				// Delete property
				state.Remove(blindsModelProperty);
			};
			// No _loading here, so each changed position schedules the delayed save in the new
			// format. Logo and CallTheClock have no old flag and keep their current positions.
			Upgrade("BlindsModel.ShowPrizes", SidebarComponentType.PrizesAndPlayers);
			Upgrade("BlindsModel.ShowPrizePool", SidebarComponentType.PrizePool);
			Upgrade("BlindsModel.ShowGameStatus", SidebarComponentType.PlayersAvgStack);
			Upgrade("BlindsModel.ShowTimeToNextBreak", SidebarComponentType.TimeToNextBreak);
			Upgrade("BlindsModel.ShowChipColorValues", SidebarComponentType.ChipSet);
			Upgrade("BlindsModel.ShowHandRankings", SidebarComponentType.HandRankings);
		}

		void SaveSidebars()
		{
			// Checked again when the delayed save runs, because _loading may have been set by a
			// restore after the save was scheduled.
			if (!_loading)
			{
				SaveInstanceState(XPlatform.AppSettings(true), "Sidebars");
			}
		}

		#endregion

		#region Overrides

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			if (!_loading)
			{
				_delayedSaveState?.Start();
			}
		}

		#endregion
	}
}

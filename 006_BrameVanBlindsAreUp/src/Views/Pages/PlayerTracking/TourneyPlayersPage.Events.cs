/*
 * Responds to events on the tournament players page. Selection changes in the entry list go to the
 * page model as the selected entry plus the number of multi-selected players. A warning can be
 * shown before adding an entry once the tournament is in the money. A go-to-latest request moves
 * the list selection to the selected player's latest entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Views.TourneyPlayers;
using BrameVan.BlindsAreUp.ViewModels;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.PlayerTracking
{
  public partial class TourneyPlayersPage : XPageBaseView
  {



    protected override void OnFirstAppearanceBackgroundThread()
    {
      base.OnFirstAppearanceBackgroundThread();
    }

    private void OnPlayerSelectionChanged()
    {
      // The page and its button bar stay suspended while the model reacts, so its updates are
      // applied together. Resume runs in the reverse order of suspend.
      SuspendLayout();
      ButtonBar.SuspendLayout();

      _tourneyPlayersPageModel.OnPlayerSelectionChanged(_playerEntryListView.SelectedPlayerEntry, _playerEntryListView.MultiSelectedPlayers.Count);

      ButtonBar.ResumeLayout();
      ResumeLayout();
    }

    private async Task<bool> WarnOnAddingPlayerWhenInTheMoney()
    {
      // The result is simply whatever the OK/Cancel message box returns.
      return await XMessageBox.ShowMessageAsync("Tournament is in-the-money.\n\nAdding an entry will change the current prize allocations.", "Warning", XMessageBoxButtons.OkCancel);
    }

    private void _tourneyPlayerViewModel_GotoLatestEntryRequested()
    {
      var player = _tourneyPlayerViewModel?.SelectedPlayerEntry?.PlayerStatus;
      // If there is no selected entry or no player status, the selection is left unchanged.
      if (!XLog.AssertNotNull(player, "Selected PlayerStatus"))
      {
        return;
      }


      _playerEntryListView.SelectedPlayerEntry = player.LatestEntry;
    }
  }
}

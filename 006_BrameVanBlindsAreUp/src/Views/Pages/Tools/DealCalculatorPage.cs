/*
 * Hosts the deal calculator view and lets the user fill it from the running game. The calculator
 * state is the DealCalcViewModel taken from the pages view model, not one the page creates, and
 * the DealCalcView is built over it. The copy button asks for confirmation first.
 * CopySettingsFromCurrentGame then writes up to six player names, stacks, prizes and the rounding
 * setting into that model, and Calculate is posted to the UI thread only if something changed. On
 * first appearance, Calculate also runs once after a one second delay.
 */
using BrameVan.BlindsAreUp.Tools.DealCalc.Models;
using BrameVan.BlindsAreUp.Tools.DealCalc.Views;
using BrameVan.BlindsAreUp.Tools.DealCalc.ViewModels;
using BrameVan.BlindsAreUp.ViewModels;
using System.Collections.Generic;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.Tools;

public class DealCalculatorPage : XPageBaseView
{
    private readonly DealCalcViewModel _dealCalcViewModel;
    private readonly DealCalcView _dealCalcView;

    public DealCalculatorPage(XPageViewType pageType, XPagesViewModel controlsViewModel) : base(pageType, controlsViewModel)
    {
        Title = "Deal Calculator";
        
        _dealCalcViewModel = controlsViewModel.DealCalcViewModel;
        _dealCalcView = new DealCalcView(_dealCalcViewModel);
        ContentView = _dealCalcView;
    }
    
    protected override void InitButtonBarButtons()
    {
        ButtonBar.AddImageButton("Copy From\nCurrent Game", null, OnCopyFromCurrentGame);
    }
    
    /// <summary>
    /// This is async void because it is a button-bar callback. The awaited confirmation means
    /// nothing is copied if the user cancels, and recalculation is skipped when the copy changed
    /// nothing.
    /// </summary>
    private async void OnCopyFromCurrentGame()
    {
        if (await XMessageBox.ShowMessageAsync("Update the Deal Calculator with Players and Prizes from the current game?", 
            "Copy From Current Game", XMessageBoxButtons.OkCancel))
        {
            if (CopySettingsFromCurrentGame())
            {
                XObject.PostToUIThread(_dealCalcViewModel.Calculate);
            }
        }
    }
    
    public override void OnAppearing()
    {
        base.OnAppearing();
        
        if (IsFirstAppearance)
        {
            XObject.PostToUIThreadDelayed(_dealCalcViewModel.Calculate, 1000);
        }
    }
    
    /// <summary>
    /// Returns true when at least one name, stack, prize or rounding value was changed. Slots are
    /// numbered 1 to 6. A slot beyond the model's PlayerStacks count gets no name or stack update,
    /// but its prize is still written.
    /// </summary>
    private bool CopySettingsFromCurrentGame()
    {
        bool hasChanges = false;
        
        var blindsModel = ControlsViewModel.BlindsModel;
        var payoutModel = blindsModel.PayoutCalculatorModel;
        
        // When using database, get from player list; otherwise use single player tracking count
        int playersRemaining;
        List<Features.Players.Models.Player>? playersInTournament = null;
        
        // With the player database, names come from the remaining players sorted by display name,
        // and the count is the size of that list. Otherwise, only a count is available and every
        // name is set empty.
        if (blindsModel.GameStatus.PlayerTrackingUsesDatabase)
        {
            playersInTournament = blindsModel.GameStatus.GetPlayersRemainingInTournament();
            playersInTournament.Sort(Features.Players.Models.Player.OrderByDisplayName);
            playersRemaining = playersInTournament.Count;
        }
        else
        {
            playersRemaining = payoutModel.PlayersRemaining;
        }
        
        // If no players, default to 6
        if (playersRemaining == 0)
        {
            // A count of zero is treated as six, so no stacks are cleared and every prize slot the
            // prize array reaches is copied.
            playersRemaining = 6;
        }
        
        // Copy player names if available
        for (int i = 1; i <= 6; i++)
        {
            // An empty name is written when no player matches the slot, so names from an earlier
            // copy are cleared.
            string playerName = "";
            
            // Use player name from player list if available
            if (playersInTournament != null && i <= playersInTournament.Count)
            {
                playerName = playersInTournament[i - 1].DisplayName;
            }
            
            if (i <= _dealCalcViewModel.PlayerStacks.Count)
            {
                var playerStack = _dealCalcViewModel.PlayerStacks[i - 1];
                if (playerStack.Name != playerName)
                {
                    hasChanges = true;
                    playerStack.Name = playerName;
                }
                
                // Clear stack if it's beyond players remaining
                if (i > playersRemaining && playerStack.Stack != 0)
                {
                    hasChanges = true;
                    playerStack.Stack = 0;
                }
            }
        }
        
        // Copy prizes (always save all, even if 0)
        var prizeArray = payoutModel.PrizeArray;
        for (int i = 1; i <= 6; i++) // Save all 6 prize spots
        {
            XDecimal<DecimalParams2> prize = 0;
            // Slot i takes a prize only when both the prize array and the remaining player count
            // reach it. For example, 3 players and a 5-entry array give prizes for slots 1 to 3
            // and zero for slots 4 to 6.
            if (i <= prizeArray.Length && i <= playersRemaining)
            {
                prize = prizeArray[i - 1];
            }
            
            // Values are written only when they differ, so hasChanges stays false if the
            // calculator already matches the game.
            if (_dealCalcViewModel.GetInputPrize(i) != prize)
            {
                hasChanges = true;
                _dealCalcViewModel.SetInputPrize(i, prize);
            }
        }
        
        // Copy round to nearest setting
        var newRoundToNearest = payoutModel.RoundToNearest;
        if (_dealCalcViewModel.RoundToNearest != newRoundToNearest)
        {
            hasChanges = true;
            _dealCalcViewModel.RoundToNearest = newRoundToNearest;
        }
        
        return hasChanges;
    }
}

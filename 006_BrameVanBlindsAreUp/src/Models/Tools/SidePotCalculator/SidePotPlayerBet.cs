/*
 * Holds one player's bet for the pot calculator. The bet is kept both as a float and as editable
 * text, and the two are synced through bindings. Setting BetSize rewrites the text as a whole
 * number or with two decimals, and text that parses sets BetSize. Display helpers format the
 * amount and fall back to "Player<number>" when no name is entered.
 */
using System;
using XLib;

namespace BrameVan.BlindsAreUp.Models.Tools.SidePotCalculator
{
    public class SidePotPlayerBet : XObject
    {
        public readonly int PlayerNumber;
        
        public SidePotPlayerBet(int playerNumber, float betSize)
        {
            PlayerNumber = playerNumber;
            PlayerName = "";
            BetSize = betSize;
            
            // Called directly so the edit text is filled before the bindings below exist.
            OnBetSizeChanged();

            Bind(nameof(BetSize), OnBetSizeChanged);
            Bind(nameof(BetSizeEditString), OnBetSizeEditStringChanged);
        }

        
        public string PlayerName { get => GetString(); set => Set(value); }
        public float BetSize { get => GetFloat(); set => Set(value); }
        public string BetSizeEditString { get => GetString(); set => Set(value); }


        /// <summary>
        /// A fraction is visible at two decimals: 12.5 gives 12 against 12.5, so "N2" is used;
        /// 12.001 rounds to 12 both ways, so "N0" is used.
        /// </summary>
        public bool BetSizeHasFraction => Math.Round(BetSize, 0) != Math.Round(BetSize, 2);
        public string BetSizeFormatted => BetSize.ToString(BetSizeHasFraction ? "N2" : "N0");
        
        public string EmptyPlayerName => $"Player{PlayerNumber}";

        public string PlayerDisplayName => String.IsNullOrWhiteSpace(PlayerName) ? EmptyPlayerName : PlayerName;
        
        public void ReformatBetSizeString()
        {
            BetSizeEditString = BetSize.ToString(BetSizeHasFraction ? "F2" : "F0");
        }

        private void OnBetSizeChanged()
        {
            ReformatBetSizeString();
        }
        
        private void OnBetSizeEditStringChanged()
        {
            // Text is parsed with the current culture. Non-blank text that fails to parse leaves
            // BetSize unchanged, while blank text sets it to 0.
            if (Single.TryParse(BetSizeEditString, out float betSize))
            {
                BetSize = betSize;
            }
            else if (String.IsNullOrWhiteSpace(BetSizeEditString))
            {
                BetSize = 0;
            }
        }
    }
}

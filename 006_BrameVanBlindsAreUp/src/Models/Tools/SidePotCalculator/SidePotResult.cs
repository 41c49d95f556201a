/*
 * Data for one pot row filled in by the side-pot calculator. Its helpers format amounts with no
 * decimals when the value is whole at two decimals, and with two decimals otherwise, using culture
 * group separators: 90 shows as "90" and 7.5 as "7.50".
 */
using System;
using System.Collections.Generic;

namespace BrameVan.BlindsAreUp.Models.Tools.SidePotCalculator
{
    public class SidePotResult
    {
        public string PotName { get; set; }
        public float PotSize { get; set; }
        /// <summary>
        /// The amount each listed player puts into this pot layer, not their total bet.
        /// </summary>
        public float PlayerContribution { get; set; }
        /// <summary>
        /// Every player taking part in this layer, sorted by player number.
        /// </summary>
        public List<SidePotPlayerBet> Players { get; set; }
        public bool ReturnAmountToPlayer { get; set; }
        public string PlayerNames { get; set; }
        public string Explain { get; set; }
        
        public bool PotSizeIsNonZero => PotSize > 0;
        public bool PotSizeHasFraction => Math.Round(PotSize, 0) != Math.Round(PotSize, 2);
        public string PotSizeFormatted => PotSize.ToString(PotSizeHasFraction ? "N2" : "N0");
        
        public bool PlayerContributionHasFraction => Math.Round(PlayerContribution, 0) != Math.Round(PlayerContribution, 2);
        public string PlayerContributionFormatted => PlayerContribution.ToString(PlayerContributionHasFraction ? "N2" : "N0");
    }
}

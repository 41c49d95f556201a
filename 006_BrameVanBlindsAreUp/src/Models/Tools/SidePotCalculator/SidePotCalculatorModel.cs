/*
 * Works out poker pots from each player's total bet. Every bet added to PlayersAndBets gets a
 * property-change handler, and a change to a name or bet size triggers Recalc. Recalc raises
 * UpdateStart and UpdateEnd around the work and sets Recalculating while RecalcInternal runs.
 * RecalcInternal sorts the bets by size and takes off layers equal to each smallest remaining
 * amount. Every non-empty layer becomes a pot with an explanation, and any surplus of the single
 * largest bet becomes a return to that player. The whole result list is then swapped in at once.
 * At most 12 players are allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XLib;

namespace BrameVan.BlindsAreUp.Models.Tools.SidePotCalculator
{
    public class SidePotCalculatorModel : XObject
    {
        public XCollection<SidePotPlayerBet> PlayersAndBets = new XCollection<SidePotPlayerBet>(true);
        public XCollection<SidePotResult> SidePotResults = new XCollection<SidePotResult>(true);
        /// <summary>
        /// AddPlayer pre-increments, so numbers rise from here. After Reset the players are 1 to 3
        /// and the next added is 4. Numbers are never reused: removing player 2 still leaves 5 as
        /// the next new number.
        /// </summary>
        private int _lastPlayerNumber = 1;
        
        public SidePotCalculatorModel()
        {
            Recalculating = false;
            PlayersAndBets.CollectionChanged += PlayersAndBets_CollectionChanged;
        }
        
        public bool CanAddPlayer { get => GetBool(); set => Set(value); }        
        public bool Recalculating { get => GetBool(); set => Set(value); }

        public event Action UpdateStart;
        public event Action UpdateEnd;

        public void AddPlayer()
        {
            // The 12-player cap matches UpdateCanAddPlayer; at the cap the assertion fails and
            // nothing is added.
            if (!XLog.Assert(PlayersAndBets.Count < 12, "MaxPlayers reached")) return;

            // No recalculation is needed: a zero bet sorts to the front, only takes part in the
            // zero first layer, and so adds no pot until it is edited.
            PlayersAndBets.Add(new SidePotPlayerBet(++_lastPlayerNumber, 0));
            UpdateCanAddPlayer();
        }

        public void RemovePlayer(SidePotPlayerBet sidePotPlayerBet)
        {
            if (!XLog.AssertArgumentNotNull(sidePotPlayerBet, "sidePotPlayerBet", "RemovePlayer")) return;
            if (!XLog.Assert(PlayersAndBets.Contains(sidePotPlayerBet))) return;
            
            PlayersAndBets.Remove(sidePotPlayerBet);
            UpdateCanAddPlayer();
            
            // Recalculated because the removed bet may have contributed to existing pots.
            Recalc();
        }

        public void Reset()
        {
            // The list rebuild is bracketed by its own UpdateStart and UpdateEnd, and Recalc then
            // raises a second pair. With three zero bets the result is the single "Empty pot"
            // entry.
            UpdateStart?.Invoke();
            
            PlayersAndBets.Clear();
            _lastPlayerNumber = 0;
            PlayersAndBets.Add(new SidePotPlayerBet(++_lastPlayerNumber, 0));
            PlayersAndBets.Add(new SidePotPlayerBet(++_lastPlayerNumber, 0));
            PlayersAndBets.Add(new SidePotPlayerBet(++_lastPlayerNumber, 0));
            UpdateCanAddPlayer();
            
            UpdateEnd?.Invoke();
            
            Recalc();
        }
        
        public void Recalc()
        {
            UpdateStart?.Invoke();
            
            try
            {
                // While this flag is set, bet property changes do not start a nested Recalc. If
                // RecalcInternal throws, the error is logged and SidePotResults keeps its previous
                // contents, because it is replaced only at the end.
                Recalculating = true;
                RecalcInternal();
            }
            catch (Exception e)
            {
                XLog.Error(e);
            }
            finally
            {
                Recalculating = false;
            }
            
            UpdateEnd?.Invoke();
        }

        private void RecalcInternal()
        {
            var playersAndBetsCopy = PlayersAndBets.OwnSafeCopy();
            var playersInPot = new List<SidePotPlayerBet>();
            var sidePotResults = new List<SidePotResult>();
            
            var count = Math.Min(playersAndBetsCopy.Count, 12);
            
            // The sort is ascending by BetSize, so each index i in the loop below is the next
            // smallest stack.
            playersAndBetsCopy.Sort((a, b) => a.BetSize.CompareTo(b.BetSize));

            if (count > 0) // Need at least one bet, otherwise next index check would be invalid
            {
                // A parallel array of the amounts each player has not yet committed; every layer
                // subtracts its size from all players at or after i.
                var betSizes = playersAndBetsCopy.Select(b => b.BetSize).ToArray();

                var idx = 0;
                // Worked example with bets A 20, B 50, C 50, D 100. Layer 0 takes 20 from each of
                // the four, making Main Pot 80 and leaving 0, 30, 30, 80. Layer 1 takes 30 from
                // three players, making Side Pot 1 of 90 and leaving 0, 0, 50. Layer 2 is 0 and is
                // dropped. Layer 3 is D's remaining 50 and becomes "Return to D".
                for (int i = 0; i < count; i++)
                {
                    var result = new SidePotResult
                    {
                        PotName = (idx == 0 ? "Main Pot" : $"Side Pot {idx}"),
                        PotSize = 0,
                        Players = new List<SidePotPlayerBet>(),
                        ReturnAmountToPlayer = false,
                    };

                    var currentBet = betSizes[i];
                    // The per-player amount of this layer, not the player's total; in the example
                    // Side Pot 1 has a contribution of 30.
                    result.PlayerContribution = currentBet;

                    playersInPot.Clear();

                    for (int j = i; j < count; j++)
                    {
                        // Rounding to two decimals after every subtraction and sum keeps float
                        // residue from defeating the exact == 0 test below.
                        betSizes[j] = (float)Math.Round(betSizes[j] - currentBet, 2, MidpointRounding.AwayFromZero);
                        result.PotSize = (float)Math.Round(result.PotSize + currentBet, 2, MidpointRounding.AwayFromZero);
                        result.Players.Add(playersAndBetsCopy[j]);
                        
                        // Players whose stacks run out in this layer; they are the smallest
                        // remaining stacks named in the explanation. Player i always ends at zero,
                        // so this list is never empty.
                        if (betSizes[j] == 0)
                        {
                            playersInPot.Add(playersAndBetsCopy[j]);
                        }
                    }
                    
                    result.Players.Sort((a, b) => a.PlayerNumber.CompareTo(b.PlayerNumber));
                    result.PlayerNames = "";
                    foreach (var player in result.Players)
                    {
                        if (result.PlayerNames != "")
                        {
                            result.PlayerNames += ", ";
                        }
                        
                        result.PlayerNames += player.PlayerDisplayName;
                    }

                    // Only the last sorted player can have money left that nobody else matched; it
                    // is marked as a return rather than a pot. If the top two bets tie, the last
                    // layer is zero and no return appears.
                    if (i == count - 1 && result.PotSize > 0)
                    {
                        result.PotName = "Return to " + playersAndBetsCopy[i].PlayerDisplayName;
                        result.ReturnAmountToPlayer = true;
                    }

                    if (result.PotSize > 0 && result.Players.Count > 0)
                    {
                        if (result.ReturnAmountToPlayer == false)
                        {
                            string playerList = "";
                            string sPlural = "";

                            playersInPot.Sort((a, b) => a.PlayerNumber.CompareTo(b.PlayerNumber));
                            
                            foreach (var player in playersInPot)
                            {
                                if (playerList.Length > 0)
                                {
                                    playerList += ", ";
                                    sPlural = "s";
                                }
                                playerList += player.PlayerDisplayName;
                            }

                            string calcString;
                            if (idx == 0)
                            {
                                // The main-pot text uses the player's total bet, for example
                                // "Smallest stack: A with 20\n4 players each contribute 20".
                                calcString = $"Smallest stack{sPlural}: {playerList} with {playersInPot[0].BetSizeFormatted}";
                            }
                            else
                            {
                                // For side pots the text subtracts all earlier contributions, for
                                // example "Smallest remaining stacks: B, C\nwith 50 - 20 = 30\n3
                                // players each contribute 30". Parentheses appear only when there
                                // are two or more earlier pots.
                                calcString = $"Smallest remaining stack{sPlural}: {playerList}\nwith {playersInPot[0].BetSizeFormatted} - ";
                                if (sidePotResults.Count > 1) calcString += "(";
                                for (int j = 0; j < sidePotResults.Count; j++)
                                {
                                    var prevResult = sidePotResults[j];
                                    if (j > 0) calcString += " + ";
                                    calcString += prevResult.PlayerContributionFormatted;
                                }
                                if (sidePotResults.Count > 1) calcString += ")";
                                calcString = calcString + " = " + result.PlayerContributionFormatted;
                            }
                            
                            calcString += $"\n{result.Players.Count} players each contribute {result.PlayerContributionFormatted}";

                            result.Explain = calcString;
                        }
                        else
                        {
                            // With earlier pots the text reads, for example, "Amount remaining
                            // after contributing to all pots\n= 100 - (20 + 30)". With only one
                            // player the return has no earlier pots and Explain stays unset.
                            if (sidePotResults.Count > 0)
                            {
                                result.Explain = "Amount remaining after contributing to all pots" +
                                     (result.Players.Any() ? $"\n= {result.Players[0].BetSizeFormatted}" : "") + " - ";
                                if (sidePotResults.Count > 1) result.Explain += "(";
                                for (int j = 0; j < sidePotResults.Count; j++)
                                {
                                    var prevResult = sidePotResults[j];
                                    if (j > 0) result.Explain += " + ";
                                    result.Explain += prevResult.PlayerContributionFormatted;
                                }

                                if (sidePotResults.Count > 1) result.Explain += ")";
                            }
                        }
                    }

                    // Zero layers are dropped and idx advances only together with the pots that
                    // are kept.
                    if (result.PotSize > 0)
                    {
                        sidePotResults.Add(result);
                        idx++;
                    }
                }
            }
            
            // If there are no contributions...
            if (sidePotResults.Count == 0)
            {
                // Placeholder used when no pot is positive, for example with no players or all
                // bets at zero.
                sidePotResults.Add(new SidePotResult
                {
                    PotName = "Empty pot",
                    PotSize = 0,
                    Players = new List<SidePotPlayerBet>(),
                    ReturnAmountToPlayer = true,
                });
            }
            
            // One ReplaceAll call swaps the whole list at once instead of changing pots one by
            // one.
            SidePotResults.ReplaceAll(sidePotResults);
        }

        private void UpdateCanAddPlayer()
        {
            CanAddPlayer = PlayersAndBets.Count < 12;
        }

        /// <summary>
        /// Handlers follow membership: removed bets are unhooked and added bets are hooked, so only
        /// bets in the list trigger recalculation.
        /// </summary>
        private void PlayersAndBets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (object element in e.OldItems)
                {
                    ((SidePotPlayerBet)element).PropertyChanged -= SidePotPlayerBet_PropertyChanged;
                }
            }
            
            if (e.NewItems != null)
            {
                foreach (object element in e.NewItems)
                {
                    ((SidePotPlayerBet)element).PropertyChanged += SidePotPlayerBet_PropertyChanged;
                }
            }
        }

        private void SidePotPlayerBet_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SidePotPlayerBet.PlayerName) || e.PropertyName == nameof(SidePotPlayerBet.BetSize))
            {
                // The guard stops property changes raised during a running recalculation from
                // starting another one.
                if (!Recalculating) Recalc();
            }
        }
    }
}

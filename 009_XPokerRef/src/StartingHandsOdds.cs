namespace XPokerRef
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;

    /// <summary>
    /// Pre-flop winning chances of the 169 Texas Hold'em starting hands ("AA", "AKs", "72o", ...)
    /// against 1 to 9 opponents holding random cards, all staying to the showdown.
    ///
    /// The odds are the hand's share of the pot (a win counts 1, a tie between n winners 1/n), as a
    /// fraction from 0 to 1. They are worked out the first time a number of opponents is asked for,
    /// by dealing <see cref="TrialsPerHand"/> random boards and opponent hands per starting hand and
    /// showing down every deal; the random numbers start from a fixed seed, so the same numbers come
    /// out every time.
    /// </summary>
    public static class StartingHandsOdds
    {
        /// <summary>
        /// Deals per starting hand: the odds come out within about one percent.
        /// </summary>
        public const int TrialsPerHand = 6000;

        const string RankChars = "23456789TJQKA";

        static readonly Dictionary<int, Dictionary<string, float>> _oddsByOtherPlayerCount = new Dictionary<int, Dictionary<string, float>>();
        static readonly object _lock = new object();

        /// <summary>
        /// The odds (0 to 1) of the starting hand, e.g. "AKs" (suited), "AKo" (offsuit) or "TT",
        /// against otherPlayerCount (1 to 9) opponents.
        /// </summary>
        public static float GetOdds(string handText, int otherPlayerCount)
        {
            return GetOddsTable(otherPlayerCount)[handText];
        }

        /// <summary>
        /// The highest and lowest odds of all starting hands against otherPlayerCount opponents.
        /// </summary>
        public static void GetOddsRange(int otherPlayerCount, out float max, out float min)
        {
            var oddsTable = GetOddsTable(otherPlayerCount);
            max = oddsTable.Values.Max();
            min = oddsTable.Values.Min();
        }

        static Dictionary<string, float> GetOddsTable(int otherPlayerCount)
        {
            lock (_lock)
            {
                if (!_oddsByOtherPlayerCount.TryGetValue(otherPlayerCount, out var oddsTable))
                {
                    oddsTable = CalculateOddsTable(otherPlayerCount);
                    _oddsByOtherPlayerCount[otherPlayerCount] = oddsTable;
                }
                return oddsTable;
            }
        }

        static Dictionary<string, float> CalculateOddsTable(int otherPlayerCount)
        {
            var oddsTable = new Dictionary<string, float>();
            var random = new Random(169 * 1000 + otherPlayerCount);

            // A card is rank * 4 + suit (rank 0 = deuce ... 12 = ace). Suits don't change the
            // odds, so one pair of cards stands for each starting hand.
            for (int high = 12; high >= 0; high--)
            {
                for (int low = high; low >= 0; low--)
                {
                    string ranks = $"{RankChars[high]}{RankChars[low]}";
                    if (high == low)
                    {
                        oddsTable[ranks] = CalculateOdds(high * 4, low * 4 + 1, otherPlayerCount, random);
                    }
                    else
                    {
                        oddsTable[ranks + "s"] = CalculateOdds(high * 4, low * 4, otherPlayerCount, random);
                        oddsTable[ranks + "o"] = CalculateOdds(high * 4, low * 4 + 1, otherPlayerCount, random);
                    }
                }
            }

            return oddsTable;
        }

        static float CalculateOdds(int card1, int card2, int otherPlayerCount, Random random)
        {
            // The deck without the player's two cards; each deal shuffles only the cards it uses to
            // the front: the five board cards, then two cards per opponent.
            int[] deck = Enumerable.Range(0, 52).Where(c => c != card1 && c != card2).ToArray();
            int cardsDealt = 5 + 2 * otherPlayerCount;
            double potShare = 0;

            for (int trial = 0; trial < TrialsPerHand; trial++)
            {
                for (int i = 0; i < cardsDealt; i++)
                {
                    int j = random.Next(i, deck.Length);
                    (deck[i], deck[j]) = (deck[j], deck[i]);
                }

                int playerValue = HandValue(card1, card2, deck);
                int ties = 0;
                bool beaten = false;
                for (int opponent = 0; opponent < otherPlayerCount && !beaten; opponent++)
                {
                    int opponentValue = HandValue(deck[5 + 2 * opponent], deck[6 + 2 * opponent], deck);
                    if (opponentValue > playerValue)
                        beaten = true;
                    else if (opponentValue == playerValue)
                        ties++;
                }

                if (!beaten)
                    potShare += 1.0 / (1 + ties);
            }

            return (float)(potShare / TrialsPerHand);
        }

        /// <summary>
        /// Value of the best five-card hand from two hole cards and the board (deck[0..4]): a higher
        /// value beats a lower one, equal values tie. Category (0 high card ... 8 straight flush) in
        /// bits 27+, then the ranks that decide within it, then a bit mask of the kickers.
        /// </summary>
        static int HandValue(int card1, int card2, int[] deck)
        {
            Span<int> suitMasks = stackalloc int[4];
            Span<int> rankCounts = stackalloc int[13];
            AddCard(card1, suitMasks, rankCounts);
            AddCard(card2, suitMasks, rankCounts);
            for (int i = 0; i < 5; i++)
                AddCard(deck[i], suitMasks, rankCounts);

            int allRanks = suitMasks[0] | suitMasks[1] | suitMasks[2] | suitMasks[3];

            int flushRanks = 0;
            for (int suit = 0; suit < 4; suit++)
            {
                if (BitOperations.PopCount((uint)suitMasks[suit]) >= 5)
                    flushRanks = suitMasks[suit];
            }

            if (flushRanks != 0)
            {
                int straightFlushHigh = StraightHigh(flushRanks);
                if (straightFlushHigh >= 0)
                    return (8 << 27) | (straightFlushHigh << 23);
            }

            int quads = -1, trips = -1, secondTrips = -1, pair = -1, secondPair = -1;
            for (int rank = 12; rank >= 0; rank--)
            {
                switch (rankCounts[rank])
                {
                    case 4: quads = rank; break;
                    case 3: if (trips < 0) trips = rank; else if (secondTrips < 0) secondTrips = rank; break;
                    case 2: if (pair < 0) pair = rank; else if (secondPair < 0) secondPair = rank; break;
                }
            }

            if (quads >= 0)
                return (7 << 27) | (quads << 23) | TopRanks(allRanks & ~(1 << quads), 1);

            if (trips >= 0 && (secondTrips >= 0 || pair >= 0))
                return (6 << 27) | (trips << 23) | (Math.Max(secondTrips, pair) << 19);

            if (flushRanks != 0)
                return (5 << 27) | TopRanks(flushRanks, 5);

            int straightHigh = StraightHigh(allRanks);
            if (straightHigh >= 0)
                return (4 << 27) | (straightHigh << 23);

            if (trips >= 0)
                return (3 << 27) | (trips << 23) | TopRanks(allRanks & ~(1 << trips), 2);

            if (secondPair >= 0)
                return (2 << 27) | (pair << 23) | (secondPair << 19) | TopRanks(allRanks & ~(1 << pair) & ~(1 << secondPair), 1);

            if (pair >= 0)
                return (1 << 27) | (pair << 23) | TopRanks(allRanks & ~(1 << pair), 3);

            return TopRanks(allRanks, 5);
        }

        static void AddCard(int card, Span<int> suitMasks, Span<int> rankCounts)
        {
            suitMasks[card & 3] |= 1 << (card >> 2);
            rankCounts[card >> 2]++;
        }

        /// <summary>
        /// Rank of the highest card of the best straight in the rank mask, or -1 if none (the ace
        /// also counts low, so A-2-3-4-5 gives the five).
        /// </summary>
        static int StraightHigh(int ranks)
        {
            int withLowAce = (ranks << 1) | ((ranks >> 12) & 1);
            for (int top = 13; top >= 4; top--)
            {
                if (((withLowAce >> (top - 4)) & 0x1F) == 0x1F)
                    return top - 1;
            }
            return -1;
        }

        /// <summary>
        /// Mask of the count highest ranks in the rank mask; masks of equal bit counts compare as
        /// their ranks do, highest first.
        /// </summary>
        static int TopRanks(int ranks, int count)
        {
            int top = 0;
            for (; count > 0 && ranks != 0; count--)
            {
                int highest = 1 << (31 - BitOperations.LeadingZeroCount((uint)ranks));
                top |= highest;
                ranks &= ~highest;
            }
            return top;
        }
    }
}

/*
 * Bundles the season a report covers with an optional player or game, and derives a file name and
 * number text for report output. Each constructor takes the season plus at most one of a player or
 * a game, so the other stays null. GetDefaultFilename and report code branch on which one is set.
 */
using System;
using XLib;
using XLib.Views;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Data;
using BrameVan.BlindsAreUp.Features.Players.Models;
using Oakplay;
using XLib.Cms;
using XLib.Settings;
using HTMLAgilityPack;
using XLib.Cms.Website;
using XLib.IO;
using XLib.Services;
using static System.Net.Mime.MediaTypeNames;
using System.Runtime.CompilerServices;
using XPokerRef;

namespace BrameVan.BlindsAreUp.Features.League.Models
{
	/********************************************************************************************************************************/
	public class ReportConfig
	{
		public SeasonData Season { get; private set; }
		public Player Player { get; private set; }
		public GameHistoryData Game { get; private set; }

        /********************************************************************************************************************************/
        public ReportConfig(SeasonData season)
		{
			XLog.AssertArgumentNotNull(season, nameof(season), ".ctor");
			this.Season = season;
		}

		/********************************************************************************************************************************/
		public ReportConfig(SeasonData season, Player player)
        {
			XLog.AssertArgumentNotNull(season, nameof(season), ".ctor");
			XLog.AssertArgumentNotNull(player, nameof(player), ".ctor");
			this.Season = season;
			this.Player = player;
        }

		/********************************************************************************************************************************/
		public ReportConfig(SeasonData season, GameHistoryData game)
		{
			XLog.AssertArgumentNotNull(season, nameof(season), ".ctor");
			XLog.AssertArgumentNotNull(game, nameof(game), ".ctor");
			this.Season = season;
			this.Game = game;
		}

		/********************************************************************************************************************************/
		public string GetDefaultFilename(string extra)
		{
			// Every constructor sets Season, so this guard matters only if a null got past the
			// constructor checks; it returns an empty name rather than a partial one.
			if (!XLog.AssertNotNull(Season, "ReportConfig.Season", nameof(GetDefaultFilename)))
				return "";

			// Parts are joined with '-' and spaces become '_'. A season "Spring League" with extra
			// "csv" gives "Spring_League-csv". With a player "Player One" it gives
			// "Spring_League-Player_Player_One-csv". A game adds its start date, written by ToYMD
			// with '-'.
			string name = Season.SeasonName.Replace(" ", "_");

			if (Game!=null)
				name += $"-Game_{Game.GameStarted.ToYMD("-")}";

			if (Player!=null)
				name += $"-Player_{Player.DisplayName.Replace(" ", "_")}";

			// A blank or whitespace-only extra adds nothing, so the name never ends with a bare
			// '-'.
			if (!string.IsNullOrWhiteSpace(extra))
				name += $"-{extra}";

			return name;
		}

		/********************************************************************************************************************************/
		public string ToStringIfNonZero(XDecimal<DecimalParams2> value)
		{
			// Zero prints as empty, so blank cells stand for zero. Fractional values keep two
			// decimals (5.5 gives "5.50") and whole values none (5 gives "5"). Both use the
			// current culture's group separators.
			if (value==0) 	return "";
			if (value.HasFraction)	return value.ToString("N2");
			return value.ToString("N0");
		}
	}
}

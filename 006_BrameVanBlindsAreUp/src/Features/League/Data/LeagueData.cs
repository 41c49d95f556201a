/*
 * Holds one league's editable settings and its seasons, and finds, creates, names and removes
 * those seasons. Settings are read and written through the base class's typed getters and setters.
 * Changing the name, description or current season id, or deleting a season, sets NeedSave. Season
 * lookup by id falls back to the season whose latest game started most recently. Settings go to
 * and come from CSV as one "name,value" line each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrameVan.BlindsAreUp.Features.GameHistory.Models;
using BrameVan.BlindsAreUp.Features.League.Models;
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;
using XLib.IO;

namespace BrameVan.BlindsAreUp.Features.League.Data {
  public class LeagueData : XObject {
    public readonly LeagueManager LeagueManager;

    public readonly int LeagueId;

    public readonly XCollection<SeasonData> Seasons = new XCollection<SeasonData>(true);

    public LeagueData(LeagueManager inLeagueManager, int inLeagueId) {
      LeagueManager = inLeagueManager;
      LeagueId = inLeagueId;
      // Starts at 1, the same id GetNextSeasonId returns for a league with no seasons.
      CurrentSeasonId = 1;
    }

    public PlayerDatabase PlayerDatabase => LeagueManager.PlayerDatabase;

    public string LeagueName {
      get => GetString("", nameof(LeagueName));
      set => Set(value, nameof(LeagueName));
    }

    public string LeagueDescription {
      get => GetString("", nameof(LeagueDescription));
      set => Set(value, nameof(LeagueDescription));
    }

    public int CurrentSeasonId {
      get => GetInt(0, nameof(CurrentSeasonId));
      set => Set(value, nameof(CurrentSeasonId));
    }

    public bool NeedSave {
      get => GetBool(false, nameof(NeedSave));
      set => Set(value, nameof(NeedSave));
    }

    /// <summary>
    /// The latest season is fetched before the new one is added, so it is passed to NewSeason as
    /// the previous season. A null result is not added.
    /// </summary>
    public SeasonData AddNewSeason() {
      SeasonData lastSeason = GetLatestSeason();
      var newSeason = SeasonData.NewSeason(this, GetNextSeasonId(), GetNewSeasonName(), lastSeason);

      if (newSeason != null) Seasons.Add(newSeason);
      return newSeason;
    }

    public void DeleteSeason(SeasonData deadSeason) {
      if (!XLog.Assert(Seasons.Contains(deadSeason))) return;

      Seasons.Remove(deadSeason);
      NeedSave = true;
    }

    /// <summary>
    /// A sorted copy puts the latest season at index 0. The default of -1 ignores nothing. If the
    /// latest season's id equals ignoreSeasonId, the runner-up is returned instead.
    /// </summary>
    public SeasonData GetLatestSeason(int ignoreSeasonId = -1) {
      List<SeasonData> ownCopy = Seasons.OwnSafeCopy();
      if (!ownCopy.Any()) return null;

      ownCopy.Sort(SeasonData.CompareReverseDateOrder);

      SeasonData lastSeason = ownCopy[0];
      if (ignoreSeasonId == -1 || lastSeason.SeasonId != ignoreSeasonId) return lastSeason;
      // Example: seasons 3 (latest) and 2 with ignoreSeasonId 3 returns season 2. Season 3 alone
      // asserts and returns null.
      if (!XLog.Assert(ownCopy.Count >= 2)) return null;
      return ownCopy[1];
    }

    /// <summary>
    /// A seasonId of -1, or any id not found, returns the season whose latest game started most
    /// recently. If no season has a game, the first season in the copy is returned.
    /// </summary>
    public SeasonData GetSeason(int seasonId) {
      IReadOnlyList<SeasonData> seasons = Seasons.SafeCopy();
      if (seasons.Count == 0) {
        // This should never happen!
        XLog.Error("League has no seasons!");
        var firstSeason = new SeasonData(this, GetNextSeasonId(), addDefaultPublishData: true);
        Seasons.Add(firstSeason);
        return firstSeason;
      }

      var mostRecentDate = DateTime.MinValue;
      SeasonData mostRecentSeason = null;
      foreach (SeasonData season in seasons) {
        if (season.SeasonId == seasonId) return season;

        GameHistoryData game = season.GetLatestGame();
        // The strict comparison means that on a tie the earlier season in the list is kept.
        if (game != null && game.GameStarted > mostRecentDate) {
          mostRecentDate = game.GameStarted;
          mostRecentSeason = season;
        }
      }

      if (seasonId != -1) XLog.Error($"Failed to find season with id = {seasonId}");
      if (mostRecentSeason == null) {
        XLog.Warning("Failed to find latest season!");
        return seasons[0];
      }

      return mostRecentSeason;
    }

    #region XObject

    /// <summary>
    /// Changes to NeedSave itself are not treated as edits of the league.
    /// </summary>
    protected override void OnPropertyChanged(string propertyName) {
      switch (propertyName) {
        case nameof(NeedSave):
          break;
        case nameof(LeagueName):
        case nameof(LeagueDescription):
        case nameof(CurrentSeasonId):
          NeedSave = true;
          break;
      }

      base.OnPropertyChanged(propertyName);
    }

    #endregion

    public void WriteCsvFields(StreamWriter w, bool isExport) {
      w.WriteLine("LeagueName," + XCsvFile.ToCsvFieldString(LeagueName));
      w.WriteLine("LeagueDescription," + XCsvFile.ToCsvFieldString(LeagueDescription));

      int currentSeasonId = CurrentSeasonId;
      // On export, the current season is written as its position in Seasons rather than its id.
      // Example: ids 4 and 7 with current 7 writes 1. If no season matches, the raw id is written.
      if (isExport) {
        SeasonData currentSeason = Seasons.FirstOrDefault(s => s.SeasonId == currentSeasonId);
        if (currentSeason != null) currentSeasonId = Seasons.IndexOf(currentSeason);
      }

      w.WriteLine($"CurrentSeasonId,{currentSeasonId}");
    }

    /// <summary>
    /// Returns false for names that are not league settings so the caller can route them elsewhere.
    /// A missing value gives "Poker League" for the name and null for the description. A missing or
    /// unparsable id gives 0.
    /// </summary>
    public bool ReadCsvField(List<string> fields) {
      if (!XLog.Assert(fields is { Count: > 0 })) return false;

      string name = fields[0];
      string field1 = fields.Count >= 2 ? fields[1] : null;

      switch (name) {
        case nameof(LeagueName):
          SetProperty(name, field1 ?? "Poker League");
          return true;
        case nameof(LeagueDescription):
          SetProperty(name, field1);
          return true;
        case nameof(CurrentSeasonId):
          CurrentSeasonId = int.TryParse(field1, out int value) ? value : 0;
          return true;
        default:
          return false;
      }
    }

    public int GetNextSeasonId() {
      // Example: ids 2 and 5 give 6. An empty list, or ids that are all zero or below, give 1.
      int maxSeasonId = Seasons.Count == 0 ? 0 : Seasons.Max(s => s.SeasonId);
      return maxSeasonId <= 0 ? 1 : maxSeasonId + 1;
    }

    public string GetNewSeasonName() {
      if (Seasons.Count == 0) {
        XLog.InternalError("No seasons found!");
        return "Season 1";
      }

      // The literal name of the new season has "Season X+1" where "X" is the current highest number in the form "Season X"
      int lastSeasonNumber = 0;
      var seasonNames = Seasons.Select(s => s.SeasonName).ToList();
      foreach (string previousName in seasonNames) {
        // Any name whose last space-separated word is an integer counts, so "Spring 2" and "Season
        // 3" together give "Season 4".
        string[] fields = previousName.Split(' ');
        if (fields.Length <= 1) continue;
        if (!int.TryParse(fields[^1], out int newNumber)) continue;
        if (newNumber > lastSeasonNumber) lastSeasonNumber = newNumber;
      }

      if (lastSeasonNumber > 0) return $"Season {lastSeasonNumber + 1}";

      // Just default to "New Season"
      return "New Season";
    }
  }
}

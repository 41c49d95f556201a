/*
 * Decides which players the lists show and tells listeners when that choice changes. Edits to
 * FilterText and to ActiveFlagNums both go through OnFilterChanged, which recomputes
 * HasActiveFilters before raising FilterChanged. ShouldShow then tests each player against the
 * current text and flags.
 */
using System;
using System.Drawing;
using System.Linq;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Players.Models;

/// <summary>
/// What the player lists show: players whose names or notes hold FilterText and who carry every
/// active flag. Flags are numbered from 1; FlagColors[flagNum - 1] is a flag's colour.
/// </summary>
public class PlayerFilterModel : XObject
{
    public enum PlayerFlag
    {
        CheckedInFlag = 1,
        TableFlag = 2,
        SeatFlag = 3,
    }

    /// <summary>
    /// Matches the three PlayerFlag values and the three FlagColors.
    /// </summary>
    public const int NumPlayerFlags = 3;
    public static readonly Color[] FlagColors = { Color.LimeGreen, Color.Gold, Color.DeepSkyBlue };

    public readonly XCollection<int> ActiveFlagNums = new XCollection<int>(true);

    public event Action FilterChanged;

    private readonly PlayerDatabase _playerDatabase;

    public PlayerFilterModel(PlayerDatabase playerDatabase)
    {
        _playerDatabase = playerDatabase;
        // Any add, remove or clear of flags refreshes HasActiveFilters and raises FilterChanged.
        ActiveFlagNums.CollectionChanged += (s, e) => OnFilterChanged();
    }

    public string FilterText { get => GetString(""); set => Set(value); }
    public bool ShowFilterFlags { get => GetBool(false); set => Set(value); }
    public bool HasActiveFilters { get => GetBool(false); private set => Set(value); }

    public void ToggleFlag(int flagNum)
    {
        if (ActiveFlagNums.Contains(flagNum))
            ActiveFlagNums.Remove(flagNum);
        else
            ActiveFlagNums.Add(flagNum);
    }

    /// <summary>
    /// Can raise FilterChanged twice, once for the text and once for the flags.
    /// </summary>
    public void ClearFilters()
    {
        FilterText = "";
        ActiveFlagNums.Clear();
    }

    public bool ShouldShow(Player player)
    {
        if (player == null)
            return false;
        var filterText = FilterText?.Trim() ?? "";
        // Text is trimmed, so blank text matches everyone; notes are searched when there is no
        // database.
        if (filterText.Length > 0 && !player.NamesOrNotesContain(filterText, _playerDatabase?.SearchIncludesNotes ?? true))
            return false;
        // With no active flags, All is true. Example: with flags 1 and 3 active, a player flagged
        // only 1 is hidden.
        return ActiveFlagNums.SafeCopy().All(flagNum => player.Flags.Contains(flagNum));
    }

    protected override void OnPropertyChanged(string propertyName)
    {
        base.OnPropertyChanged(propertyName);
        // Setting HasActiveFilters inside OnFilterChanged comes back here under its own name, so
        // it does not loop.
        if (propertyName == nameof(FilterText))
            OnFilterChanged();
    }

    private void OnFilterChanged()
    {
        // Whitespace-only text counts as no filter, in step with the trim in ShouldShow.
        HasActiveFilters = !string.IsNullOrWhiteSpace(FilterText) || ActiveFlagNums.Count > 0;
        FilterChanged?.Invoke();
    }
}

/*
 * Holds where each sidebar component is shown, with one SidebarPosition property per component,
 * plus the two custom texts and the player name format. These values are persisted as instance
 * state under "Sidebars" in app settings. Any property change made while SuspendSave is false
 * starts a delayed task whose callback is SaveSidebars; calling SaveSidebars directly writes at
 * once. SuspendSave starts true and is cleared at the end of the constructor and after
 * RestoreSidebars reads state, so setting defaults or restored values triggers no save. The class
 * also creates the CallTheClockModel, which keeps its own settings under separate keys.
 */
using BrameVan.BlindsAreUp.Features.Players.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Models.Sidebar;

public class SidebarModel : XObject
{
    private XBlindsModel _blindsModel;
    /// <summary>
    /// Created after ResetAsFirstInstall has set its defaults; SuspendSave is still true at that
    /// point, so those sets never try to start it.
    /// </summary>
    private XDelayedTask _delayedSaveState;
    /// <summary>
    /// True until the constructor finishes; while true, property changes start no save and
    /// SaveSidebars writes nothing.
    /// </summary>
    public bool SuspendSave = true;
    public readonly CallTheClockModel CallTheClockModel;

    public SidebarModel(XBlindsModel bm)
    {
        _blindsModel = bm;

        // put sidebar back to "first install defaults"
        ResetAsFirstInstall();

        // prepare delayed save
        _delayedSaveState = new XDelayedTask(SaveSidebars, 500);

        // Initialize the Call the Clock model
        CallTheClockModel = new CallTheClockModel(_blindsModel);

        // Resume the normal saving of settings as sidebars are adjusted
        SuspendSave = false;
    }

    #region Properties

    #region Index by SidebarComponentType - Used in various places in the client that are focused on the identification of the component type

    public void SetComponentPosition(SidebarComponentType type, SidebarPosition position)
    {
        // The name is the enum name plus "Position", e.g. CallTheClock gives
        // "CallTheClockPosition", so it must match one of the position properties below.
        var name = type.ToString() + "Position";
        SetProperty(name, position);
    }

    public SidebarPosition GetComponentPosition(SidebarComponentType type)
    {
        var name = type.ToString() + "Position";
        return GetProperty<SidebarPosition>(name);
    }
    #endregion

    #region Index by property name - Used in those places where the focus is more on the "sidebar" business rather than component type

    // position for each type of sidebar (do not use directly, use setters/getters to handle special cases)
    public SidebarPosition PrizesAndPlayersPosition { get => Get<SidebarPosition>(); set => Set(value); }
    public SidebarPosition PrizePoolPosition { get => Get<SidebarPosition>(); set => Set(value); }
    public SidebarPosition Custom1Position { get => Get<SidebarPosition>(); set => Set(value); }
    public SidebarPosition PlayersAvgStackPosition { get => Get<SidebarPosition>(); set => Set(value); }
    public SidebarPosition TimeToNextBreakPosition { get => Get<SidebarPosition>(); set => Set(value); }
    public SidebarPosition Custom2Position { get => Get<SidebarPosition>(); set => Set(value); }
    public SidebarPosition ChipSetPosition { get => Get<SidebarPosition>(); set => Set(value); }
    public SidebarPosition HandRankingsPosition { get => Get<SidebarPosition>(); set => Set(value); }
    public SidebarPosition CallTheClockPosition { get => Get<SidebarPosition>(); set => Set(value); }
    public SidebarPosition LogoPosition { get => Get<SidebarPosition>(); set => Set(value); }

    // Custom Text (unique to "Custom" sidebars...only available to modify on desktop client)
    public string Custom1Text { get => GetString() ; set => Set(value); }
    public string Custom2Text { get=> GetString(); set => Set(value); }
    public PlayerNameFormat PlayerNameFormat { get => Get<PlayerNameFormat>(); set => Set(value); }
    #endregion
    #endregion

    #region Utility methods

    public static string GetComponentTitle(SidebarComponentType type)
    {
        switch (type)
        {
            case SidebarComponentType.None: return "(None)";
            case SidebarComponentType.PrizesAndPlayers: return "Prize List";
            case SidebarComponentType.PrizePool: return "Prize Pool & Entries";
            case SidebarComponentType.Custom1: return "Custom 1";
            case SidebarComponentType.PlayersAvgStack: return "Players & Avg Stack";
            case SidebarComponentType.TimeToNextBreak: return "Time to Next Break";
            case SidebarComponentType.Custom2: return "Custom 2";
            case SidebarComponentType.ChipSet: return "Chip Set";
            case SidebarComponentType.HandRankings: return "Poker Hand Rankings";
            case SidebarComponentType.CallTheClock: return "Call the Clock";
            case SidebarComponentType.Logo: return "Logo";
            // Unknown values are logged as an internal error and get an empty title.
            default: XLog.InternalError($"Unsupported sidebar component type '{type}'"); return "";
        }
    }

    public static string GetComponentPositionPropertyName(SidebarComponentType type)
    {
        // Follows the same naming rule as SetComponentPosition, e.g. Logo gives "LogoPosition".
        return $"{type}Position";
    }
    public static string GetComponentTextPropertyName(SidebarComponentType type)
    {
        // Among the properties here, only Custom1 and Custom2 have a matching Text property:
        // "Custom1Text" and "Custom2Text".
        return $"{type}Text";
    }

    public static bool IsCustomSidebarComponent(SidebarComponentType type)
    {
        if (type == SidebarComponentType.Custom1 ||
            type == SidebarComponentType.Custom2)
            return true;
        return false;
    }
    public void RestoreSidebars(ISettings settings)
    {
        // Upgrade from old versions
        if (settings.Contains("BlindsModel.ShowPrizes"))
        {
            // The old "BlindsModel.ShowPrizes" key marks settings from before the "Sidebars" state
            // existed. Such settings are converted instead of read, and the conversion removes
            // that key, so this branch runs only once.
            UpgradeFromBlindsModelSettings(settings);
            return;
        }

        // Due to the interaction of Set() with SaveSidebars(), this should
        // be a temporary measure that we should remove once we have totally
        // isolated this process
        SuspendSave = true;

        // With SuspendSave true, the property sets made by the restore start no delayed save, so
        // the values just read aren't written straight back.
        RestoreInstanceState(settings, "Sidebars");

        // Resume the normal saving of settings as sidebars are adjusted
        SuspendSave = false;
    }

    public void ResetAsFirstInstall()
    {
        // Five components default to Left, the logo to Right, and the other four, both custom ones
        // included, to None.
        PrizesAndPlayersPosition = SidebarPosition.Left;
        PrizePoolPosition = SidebarPosition.Left;
        Custom1Position = SidebarPosition.None;
        PlayersAvgStackPosition = SidebarPosition.Left;
        TimeToNextBreakPosition = SidebarPosition.Left;
        Custom2Position = SidebarPosition.None;
        ChipSetPosition = SidebarPosition.Left;
        HandRankingsPosition = SidebarPosition.None;
        CallTheClockPosition = SidebarPosition.None;
        LogoPosition = SidebarPosition.Right;
        Custom1Text = "Custom text here";
        Custom2Text = "Custom text here";
        PlayerNameFormat = PlayerNameFormat.Nickname;
    }

    private void UpgradeFromBlindsModelSettings(ISettings state)
    {
        // Only these six components are converted; the others, including Custom1, Custom2,
        // CallTheClock and Logo, keep their current positions.
        Upgrade("BlindsModel.ShowPrizes", SidebarComponentType.PrizesAndPlayers);
        Upgrade("BlindsModel.ShowPrizePool", SidebarComponentType.PrizePool);
        Upgrade("BlindsModel.ShowGameStatus", SidebarComponentType.PlayersAvgStack);
        Upgrade("BlindsModel.ShowTimeToNextBreak", SidebarComponentType.TimeToNextBreak);
        Upgrade("BlindsModel.ShowChipColorValues", SidebarComponentType.ChipSet);
        Upgrade("BlindsModel.ShowHandRankings", SidebarComponentType.HandRankings);

        void Upgrade(string name, SidebarComponentType type)
        {
            // A true flag maps to Left and false to None, e.g. ShowHandRankings true puts
            // HandRankings on the left; the old key is then removed.
            var value = state.GetBoolean(name);
            SetComponentPosition(type, value ? SidebarPosition.Left : SidebarPosition.None);
            state.Remove(name);
        }
    }

    public void SaveSidebars()
    {
        if (!SuspendSave)
        {
            // cancel any previously-queued save operations
            _delayedSaveState.Cancel();
            SaveInstanceState(XPlatform.AppSettings(), "Sidebars");
        }
    }
    #endregion

    #region Events: notify listeners about property changes, etc.

    override protected void OnPropertyChanged(string name)
    {
        base.OnPropertyChanged(name);

        // Only the delayed task is started here; the actual write happens when the task calls
        // SaveSidebars.
        if (!SuspendSave)
            _delayedSaveState?.Start();
    }
    #endregion
}

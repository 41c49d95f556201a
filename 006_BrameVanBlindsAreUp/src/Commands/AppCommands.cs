/*
 * Defines the app's keyboard commands as static AppCommand objects, gathers them into All, and
 * routes key events to them. One AppCommands instance is built with the pages view model and
 * publishes itself as Instance. Every command's lambdas reach the blinds model, page state and
 * views through Instance, so it must be constructed before any command is checked or run.
 * ProcessKey maps a key to the first matching command in All and then asks that command whether it
 * can run. Most commands combine the shared category check in CanExecute with their own state
 * checks.
 */
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;
using BrameVan.BlindsAreUp.Views.Main.NavBar;
using BrameVan.BlindsAreUp.Views.Pages;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Commands;

public class AppCommands : XObject
{
  /// <summary>
  /// Set by the instance constructor; until then it is null, and any command's CanExecuteAction or
  /// ExecuteAction would throw when dereferencing it.
  /// </summary>
  public static AppCommands Instance { get; private set; } = null!;
  private readonly XPagesViewModel _pagesViewModel;
  /// <summary>
  /// Created on first access through the property below and then reused, so one dialog object
  /// serves every Show Shortcuts request.
  /// </summary>
  private KeyboardShortcutsDialog? _keyboardShortcutsDialog;

  public KeyboardShortcutsDialog KeyboardShortcutsDialog =>
    _keyboardShortcutsDialog ??= new KeyboardShortcutsDialog();

  /// <summary>
  /// Assigned from outside. The Add/Undo tracking commands dereference it with ! on every check, so
  /// it must be set before one of their keys reaches ProcessKey.
  /// </summary>
  public RunTourneyPage? RunTourneyPage;
  public AppNavBar? AppNavBar;

  /// <summary>
  /// Order matters: ProcessKey takes the first match, and the shortcuts dialog lists each
  /// category's rows in this order.
  /// </summary>
  public static readonly List<AppCommand<CommandType>> All;

  static AppCommands()
  {
    // Static field initializers run before this constructor body, so every command field
    // referenced here is already built.
    All =
    [
      NavigateBack,
      ToggleFullScreen,
      ShowShortcuts,
      ToggleTimer,
      PreviousLevel,
      NextLevel,
      ChangePrevNextLevelMode,
      ChangePrevNextLevelModeBack,
      CallTheClock,
      AddPlayer, UndoPlayer,
      AddRebuy, UndoRebuy,
      AddAddOn, UndoAddOn,
      AddBounty, UndoBounty,
      AddEarlyBird, UndoEarlyBird,
      AddExtra, UndoExtra,
      AddKnockout, UndoKnockout,
      SelectPreviousTab,
      SelectNextTab,
      SelectRunTourneyScreen,
      SelectTourneyPlayersScreen,
      SelectMoneyAndPrizesScreen,
      SelectSetUpTourneyScreen,
      SelectDisplaySettingsScreen,
      SelectAlarmSettingsScreen,
      SelectPlayerDatabaseScreen,
    ];
    All.Add(SelectPokerLeagueScreen);
    All.Add(SelectToolsScreen);
    All.Add(SelectCastScreen);
  }

  public AppCommands(XPagesViewModel viewModel)
    : base()
  {
    Instance = this;
    // Defaults to enabled when nothing is stored; the binding below writes each later change back
    // under the same key.
    KeyboardShortcutsEnabled =
      XPlatform.AppSettings().GetBoolean("KeyboardShortcuts.Enabled", true);
    Bind(nameof(KeyboardShortcutsEnabled), () => {
      XPlatform.AppSettings().SetBoolean(
        "KeyboardShortcuts.Enabled", KeyboardShortcutsEnabled);
    });
    _pagesViewModel = viewModel;
  }

  public bool KeyboardShortcutsEnabled {
    get => GetBool(false);
    set => Set(value);
  }

  public void ProcessKey(XViewUIEventArgs ev)
  {
    // A key already handled elsewhere is logged as a failed assertion and ignored rather than run
    // again.
    if (!XLog.Assert(!ev.Handled, "ProcessKey")) {
      return;
    }
    var keyCode = ev.Key;
    // Events without a key code, and every key while shortcuts are disabled, leave the event
    // unhandled.
    if (!keyCode.HasKeyCode || !KeyboardShortcutsEnabled) {
      return;
    }
    // Only the first command whose primary or secondary shortcut equals the key is considered; if
    // it cannot execute, no later command is tried and Handled stays false.
    var command = All.FirstOrDefault(c =>
        c.ShortcutKeys == keyCode || c.ShortcutKeys2 == keyCode);
    if (command is not null && command.CanExecute(null)) {
      command.Execute(null);
      ev.Handled = true;
      return;
    }
  }

  /// <summary>
  /// This is the category check shared by most commands. Global always passes, TourneyControl needs
  /// full screen or the Run Tourney page, and SelectScreen needs windowed mode. For example, on the
  /// Money &amp; Prizes page in windowed mode, Space is refused; after full screen is turned on, it
  /// starts or pauses the timer.
  /// </summary>
  private bool CanExecute(CommandType commandType)
  {
    switch (commandType) {
    case CommandType.None:
      return false;
    case CommandType.Global:
      return true;
    case CommandType.TourneyControl:
      return _pagesViewModel.BlindsModel.FullScreen
          || _pagesViewModel.CurrentPage == XPageViewType.RunTourney;
    case CommandType.SelectScreen:
      return !_pagesViewModel.BlindsModel.FullScreen;
    default:
      // Unknown categories are logged but allowed, so they pass in every state.
      XLog.InternalError($"Unsupported CommandType: {commandType}");
      return true;
    }
  }

  // Commands

  private static XPagesViewModel PagesViewModel => Instance._pagesViewModel;
  private static XBlindsModel BlindsModel => Instance._pagesViewModel.BlindsModel;

  /// <summary>
  /// Escape on every platform; Android adds Alt+Left as a second binding, other platforms have
  /// none.
  /// </summary>
  public static readonly AppCommand<CommandType> NavigateBack = new() {
    CommandParam = CommandType.Global,
    Text = "Navigate Back",
    CanExecuteAction = p => Instance.CanExecute(p),
    ExecuteAction = p => XPlatform.Application.OnNavigateBack(),
    ShortcutKeys = XKeys.Escape,
    ShortcutKeys2 = XPlatform.IsAndroid ? XKeys.Combine(XKeys.Alt, XKeys.Left) : XKeys.None,
  };

  public static readonly AppCommand<CommandType> ToggleFullScreen = new() {
    CommandParam = CommandType.Global,
    Text = "Toggle Full Screen",
    CanExecuteAction = p => Instance.CanExecute(p),
    ExecuteAction = p => BlindsModel.ToggleFullScreen(),
    ShortcutKeys = XKeys.Combine(XKeys.Control, XKeys.Tab),
  };

  public static readonly AppCommand<CommandType> ShowShortcuts = new() {
    CommandParam = CommandType.Global,
    Text = "Show Shortcuts",
    CanExecuteAction = p => Instance.CanExecute(p),
    ExecuteAction = p => Instance.KeyboardShortcutsDialog.ShowShortcutsDialog(),
    ShortcutKeys = XPlatform.IsAndroid ? XKeys.Combine(XKeys.Alt, (int)'/')
                                       : XKeys.Combine(XKeys.Control, (int)'/'),
  };

  public static readonly AppCommand<CommandType> ToggleTimer = new() {
    CommandParam = CommandType.TourneyControl,
    Text = "Start or Pause Timer",
    CanExecuteAction = p => Instance.CanExecute(p),
    ExecuteAction = p => {
      // One key toggles: the current Running state decides between pause and start.
      if (BlindsModel.Running) {
        BlindsModel.pauseTimer();
      }
      else {
        BlindsModel.startTimer();
      }
    },
    ShortcutKeys = XKeys.Space,
  };

  /// <summary>
  /// Also requires CanGoToPrev, so when stepping back is not possible the key is left unhandled.
  /// </summary>
  public static readonly AppCommand<CommandType> PreviousLevel = new() {
    CommandParam = CommandType.TourneyControl,
    Text = "Previous Level/Time",
    CanExecuteAction = p => Instance.CanExecute(p) && BlindsModel.CanGoToPrev(),
    ExecuteAction = p => BlindsModel.UserPrevious(),
    ShortcutKeys = XKeys.Combine(XKeys.Control, XKeys.Left),
  };

  public static readonly AppCommand<CommandType> NextLevel = new() {
    CommandParam = CommandType.TourneyControl,
    Text = "Next Level/Time",
    CanExecuteAction = p => Instance.CanExecute(p) && BlindsModel.CanGoToNext(),
    ExecuteAction = p => BlindsModel.UserNext(),
    ShortcutKeys = XKeys.Combine(XKeys.Control, XKeys.Right),
  };

  /// <summary>
  /// Disabled in full screen even though the TourneyControl check alone would pass there.
  /// Ctrl+Shift+Left calls the backward cycle, the next command binds Ctrl+Shift+Right to the
  /// forward cycle, and the dialog shows both keys on this command's row.
  /// </summary>
  public static readonly AppCommand<CommandType> ChangePrevNextLevelMode = new() {
    CommandParam = CommandType.TourneyControl,
    Text = "Change Level/Time Mode",
    CanExecuteAction = p => Instance.CanExecute(p)
                         && !BlindsModel.FullScreen, // Prev/Next are always visible in FullScreen
    ExecuteAction = p => BlindsModel.CyclePrevNextModeBack(),
    ShortcutKeys = XKeys.Combine(XKeys.Control, XKeys.Shift, XKeys.Left),
  };

  public static readonly AppCommand<CommandType> ChangePrevNextLevelModeBack = new() {
    CommandParam = CommandType.TourneyControl,
    Text = "Change Level/Time Mode",
    CanExecuteAction = p => Instance.CanExecute(p)
                         && !BlindsModel.FullScreen, // Prev/Next are always visible in FullScreen
    ExecuteAction = p => BlindsModel.CyclePrevNextMode(),
    ShortcutKeys = XKeys.Combine(XKeys.Control, XKeys.Shift, XKeys.Right),
  };

  /// <summary>
  /// Runs only while the sidebar's Call the Clock position is not None; Ctrl+C then starts or stops
  /// that clock.
  /// </summary>
  public static readonly AppCommand<CommandType> CallTheClock = new() {
    CommandParam = CommandType.TourneyControl,
    Text = "Call the Clock\nwhen shown on sidebar",
    CanExecuteAction = p => Instance.CanExecute(p) &&
                            BlindsModel.SidebarModel.CallTheClockPosition != Models.Sidebar.SidebarPosition.None,
    ExecuteAction = p => BlindsModel.SidebarModel.CallTheClockModel.StartStopClock(),
    ShortcutKeys = XKeys.Combine(XKeys.Control, (int)'C'),
  };

  #region TourneyControlCommand

  /// <summary>
  /// Each tracking type gets an Add command on the bare letter and an Undo command on Shift plus
  /// the same letter, for example P and Shift+P for players.
  /// </summary>
  public static readonly AppCommand<CommandType> AddPlayer =
    TourneyControlCommand(true, PlayerTrackingType.Player, 'P');

  public static readonly AppCommand<CommandType> UndoPlayer =
    TourneyControlCommand(false, PlayerTrackingType.Player, 'P');

  public static readonly AppCommand<CommandType> AddRebuy =
    TourneyControlCommand(true, PlayerTrackingType.Rebuy, 'R');

  public static readonly AppCommand<CommandType> UndoRebuy =
    TourneyControlCommand(false, PlayerTrackingType.Rebuy, 'R');

  public static readonly AppCommand<CommandType> AddAddOn =
    TourneyControlCommand(true, PlayerTrackingType.AddOn, 'A');

  public static readonly AppCommand<CommandType> UndoAddOn =
    TourneyControlCommand(false, PlayerTrackingType.AddOn, 'A');

  public static readonly AppCommand<CommandType> AddBounty =
    TourneyControlCommand(true, PlayerTrackingType.Bounty, 'B');

  public static readonly AppCommand<CommandType> UndoBounty =
    TourneyControlCommand(false, PlayerTrackingType.Bounty, 'B');

  public static readonly AppCommand<CommandType> AddEarlyBird =
    TourneyControlCommand(true, PlayerTrackingType.EarlyBird, 'Y');

  public static readonly AppCommand<CommandType> UndoEarlyBird =
    TourneyControlCommand(false, PlayerTrackingType.EarlyBird, 'Y');

  public static readonly AppCommand<CommandType> AddExtra =
    TourneyControlCommand(true, PlayerTrackingType.Extra, 'X');

  public static readonly AppCommand<CommandType> UndoExtra =
    TourneyControlCommand(false, PlayerTrackingType.Extra, 'X');

  /// <summary>
  /// Knockout passes its own label instead of the tracking action's tile title, giving "Add
  /// Knockout" and "Undo Knockout".
  /// </summary>
  public static readonly AppCommand<CommandType> AddKnockout =
    TourneyControlCommand(true, PlayerTrackingType.Knockout, 'K', "Knockout");

  public static readonly AppCommand<CommandType> UndoKnockout =
    TourneyControlCommand(false, PlayerTrackingType.Knockout, 'K', "Knockout");

  /// <summary>
  /// Builds an Add or Undo command for one player-tracking tile. The tile is looked up again on
  /// every check and run, and a missing tile fails the null assertion and disables the command.
  /// </summary>
  private static AppCommand<CommandType> TourneyControlCommand(bool add, PlayerTrackingType type,
    char keyChar, string? uiText = null
  ) =>
    new AppCommand<CommandType> {
      CommandParam = CommandType.TourneyControl,
      Text = (add ? "Add " : "Undo ") + (uiText ?? PlayerTrackingAction.Actions[(int)type].TileSingularTitle),
      CanExecuteAction = p => {
        // Evaluated before the category check, so RunTourneyPage must be non-null whenever this
        // command is matched.
        var tourneyControlTile = Instance.RunTourneyPage!.TourneyControlPanel.GetTile(type);
        return Instance.CanExecute(p)
            && XLog.AssertNotNull(tourneyControlTile)
            && (add ? tourneyControlTile.CanAdd : tourneyControlTile.CanUndo);
      },
      ExecuteAction = p => {
        var tourneyControlTile = Instance.RunTourneyPage!.TourneyControlPanel.GetTile(type);
        if (XLog.AssertNotNull(tourneyControlTile)) {
          // CanAdd/CanUndo are checked again here, so a direct Execute call does nothing when the
          // tile disallows the action.
          if (add && tourneyControlTile.CanAdd) {
            tourneyControlTile.OnAddClicked();
          }
          else if (!add && tourneyControlTile.CanUndo) {
            tourneyControlTile.OnUndoClicked();
          }
        }
      },
      ShortcutKeys = add ? new XKeys(keyChar) : XKeys.Combine(XKeys.Shift, (int)keyChar),
    };

  #endregion

  public static readonly AppCommand<CommandType> SelectPreviousTab = new() {
    CommandParam = CommandType.SelectScreen,
    Text = "Select Previous\non main tab bar",
    CanExecuteAction = p => Instance.CanExecute(p) && !BlindsModel.FullScreen,
    ExecuteAction = p => Instance.AppNavBar!.SelectPreviousTab(),
    ShortcutKeys = XPlatform.IsAndroid ? XKeys.PageUp : XKeys.Combine(XKeys.Control, XKeys.PageUp),
    ShortcutKeys2 = XPlatform.IsAndroid ? XKeys.Combine(XKeys.Alt, XKeys.Up) : XKeys.None,
  };

  public static readonly AppCommand<CommandType> SelectNextTab = new() {
    CommandParam = CommandType.SelectScreen,
    Text = "Select Next\non main tab bar",
    CanExecuteAction = p => Instance.CanExecute(p) && !BlindsModel.FullScreen,
    ExecuteAction = p => Instance.AppNavBar!.SelectNextTab(),
    ShortcutKeys = XPlatform.IsAndroid ? XKeys.PageDown : XKeys.Combine(XKeys.Control, XKeys.PageDown),
    ShortcutKeys2 = XPlatform.IsAndroid ? XKeys.Combine(XKeys.Alt, XKeys.Down) : XKeys.None,
  };

  #region SelectScreenCommand

  /// <summary>
  /// Screen shortcuts are Alt+letter on Android and Ctrl+Shift+letter elsewhere, so they do not
  /// collide with the bare and Shift letters of the tracking commands (R, A, P) or with Ctrl+C.
  /// </summary>
  public static readonly AppCommand<CommandType> SelectRunTourneyScreen =
    SelectScreenCommand(XPageViewType.RunTourney, "Run Tourney", 'R');

  public static readonly AppCommand<CommandType> SelectTourneyPlayersScreen =
    SelectScreenCommand(XPageViewType.TourneyPlayersPage, "Tourney Players", 'T');

  public static readonly AppCommand<CommandType> SelectMoneyAndPrizesScreen =
    SelectScreenCommand(XPageViewType.MoneyAndPrizes, "Money & Prizes", 'M');

  public static readonly AppCommand<CommandType> SelectSetUpTourneyScreen =
    SelectScreenCommand(XPageViewType.SetUpTourney, "Set Up Tourney", 'S');

  public static readonly AppCommand<CommandType> SelectDisplaySettingsScreen =
    SelectScreenCommand(XPageViewType.DisplaySettings, "Display Settings", 'D');

  public static readonly AppCommand<CommandType> SelectAlarmSettingsScreen =
    SelectScreenCommand(XPageViewType.AlarmSettings, "Alarm Settings", 'A');

  public static readonly AppCommand<CommandType> SelectPlayerDatabaseScreen =
    SelectScreenCommand(XPageViewType.PlayerDatabase, "Player Database", 'P');

  public static readonly AppCommand<CommandType> SelectPokerLeagueScreen =
    SelectScreenCommand(XPageViewType.PokerLeague, "Poker League", 'L');

  public static readonly AppCommand<CommandType> SelectToolsScreen =
    SelectScreenCommand(XPageViewType.Tools, "Tools", 'O');

  public static readonly AppCommand<CommandType> SelectCastScreen =
    SelectScreenCommand(XPageViewType.CastBlindsDisplay, "Cast Helper", 'C');

  /// <summary>
  /// Builds a command that jumps to one page. Its CanExecuteAction skips the shared category check,
  /// so it also works in full screen: it is enabled whenever full screen is on or a different page
  /// is showing. For example, in full screen on Run Tourney, Ctrl+Shift+R leaves full screen and
  /// stays on that page.
  /// </summary>
  private static AppCommand<CommandType> SelectScreenCommand(XPageViewType pageType,
    string title, char keyChar
  ) =>
    new AppCommand<CommandType> {
      CommandParam = CommandType.SelectScreen,
      Text = title,
      CanExecuteAction = p => Instance._pagesViewModel.CurrentPage != pageType || BlindsModel.FullScreen,
      ExecuteAction = p => {
        if (BlindsModel.FullScreen) {
          BlindsModel.FullScreen = false;
        }
        // Tourney Players depends on the tracking mode. With the database, it configures and opens
        // the players page; otherwise it opens the status-numbers page. CanExecute compares
        // against TourneyPlayersPage, so the command stays enabled while the status-numbers page
        // is shown.
        if (pageType == XPageViewType.TourneyPlayersPage) {
          if (BlindsModel.PlayerTrackingUsesDatabase) {
            Instance._pagesViewModel.TourneyPlayersPageModel.RequestConfigureForAnyAction();
            Instance._pagesViewModel.NavigateToWithNoReturn(XPageViewType.TourneyPlayersPage);
          }
          else {
            Instance._pagesViewModel.NavigateToWithNoReturn(XPageViewType.TourneyStatusNumbersPage);
          }
        }
        else {
          Instance._pagesViewModel.NavigateToWithNoReturn(pageType);
        }
      },
      ShortcutKeys = XPlatform.IsAndroid ? XKeys.Combine(XKeys.Alt, keyChar)
                                         : XKeys.Combine(XKeys.Control, XKeys.Shift, keyChar),
    };

  #endregion
}

/*
 * Enums describing the sidebar: the component types it can show, its width choices, and which side
 * of the screen it sits on.
 */
namespace BrameVan.BlindsAreUp.Models.Sidebar;

public enum SidebarComponentType
{
    None,

    PrizesAndPlayers,
    PrizePool,
    Custom1,
    PlayersAvgStack,
    TimeToNextBreak,
    Custom2,
    ChipSet,
    HandRankings,
    CallTheClock,
    Logo,
}

public enum SidebarWidthType
{
    Narrow,
    Default,
    Wide,
    ExtraWide,
}

public enum SidebarPosition
{
    None,
    Left,
    Right,
}

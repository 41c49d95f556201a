/*
 * Chooses a quick-setup game style and how antes are applied.
 */
using System.Runtime;

namespace BrameVan.BlindsAreUp.Features.QuickSetup.Models;

public enum GameType
{
    Normal,
    Turbo,
    DeepStack,
    Cash,
    MicroStakes,
}

public enum AnteType
{
    None,
    Normal,
    BigBlind,
}

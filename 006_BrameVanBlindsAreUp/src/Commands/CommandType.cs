/*
 * Classifies commands into three kinds, with None as the zero default value.
 */
using BrameVan.BlindsAreUp.Models;

namespace BrameVan.BlindsAreUp.Commands;

public enum CommandType
{
    None,

    Global,
    TourneyControl,
    SelectScreen,
}

using BrameVan.BlindsAreUp.Features.Players.Models;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Players;

/// <summary>
/// Builds the names shown for a player from a PlayerNameFormat. name1 is the name in that
/// format; name2 is the other name the player goes by (the nickname beside a first/last name, or
/// the first/last name beside a nickname), or null when there is none.
/// </summary>
public static class PlayerNameUtils
{
    public static void FormatNames(PlayerNameFormat format, string nickname, string firstName, string lastName, out string name1, out string name2)
    {
        nickname = nickname?.Trim() ?? "";
        firstName = firstName?.Trim() ?? "";
        lastName = lastName?.Trim() ?? "";
        string fullName = (firstName + " " + lastName).Trim();

        string formatted;
        switch (format)
        {
            case PlayerNameFormat.Nickname:
            case PlayerNameFormat.NicknameThenFirstLastName:
                formatted = nickname;
                break;
            case PlayerNameFormat.FirstNameOnly:
                formatted = firstName;
                break;
            case PlayerNameFormat.FirstNameAndInitial:
                formatted = (firstName + (lastName.Length > 0 ? " " + lastName.Substring(0, 1) + "." : "")).Trim();
                break;
            case PlayerNameFormat.InitialAndLastName:
                formatted = ((firstName.Length > 0 ? firstName.Substring(0, 1) + ". " : "") + lastName).Trim();
                break;
            default:
                formatted = fullName;
                break;
        }

        bool formattedIsNickname = formatted.Length > 0 && formatted == nickname;
        if (formatted.Length == 0)
        {
            // Falls back to whichever name the player has.
            formattedIsNickname = nickname.Length > 0 && (format == PlayerNameFormat.Nickname || format == PlayerNameFormat.NicknameThenFirstLastName || fullName.Length == 0);
            formatted = formattedIsNickname ? nickname : fullName;
        }

        name1 = formatted;
        if (formattedIsNickname)
            name2 = fullName.Length > 0 ? fullName : null;
        else
            name2 = nickname.Length > 0 && nickname != formatted ? nickname : null;
    }

    public static string GetShortName(PlayerNameFormat format, string nickname, string firstName, string lastName)
    {
        FormatNames(format, nickname, firstName, lastName, out string name1, out _);
        return name1;
    }

    /// <summary>
    /// The two lines shown for a player, or for an entry or other object standing for one.
    /// </summary>
    public static void GetNamesForTwoLines(XObject playerObject, out string name1, out string name2)
    {
        if (playerObject is Player player)
        {
            player.GetScreenNames(out name1, out name2);
            name2 ??= "";
            return;
        }
        name1 = playerObject is PlayerEntry playerEntry ? playerEntry.DisplayName : playerObject?.GetProperty<string>("DisplayName", "") ?? "";
        name2 = "";
    }
}

using System.Xml.Serialization;

namespace BrameVan.BlindsAreUp.Features.Players.Models;

/// <summary>
/// The format with which player names will be displayed in the app.
/// </summary>
public enum PlayerNameFormat
{
    /// <summary>
    /// Always display the player's "Nickname", if they have one.
    /// </summary>
    Nickname,

    /// <summary>
    /// Display the player as "FirstName LastName".
    /// </summary>
    FirstLastName,

    /// <summary>
    /// Display only the player's "First Name".
    /// </summary>
    FirstNameOnly,

    /// <summary>
    /// Display the player as "First Name + Initial".
    /// </summary>
    FirstNameAndInitial,

    /// <summary>
    /// Display the player as "Initial LastName".
    /// </summary>
    InitialAndLastName,

    /// <summary>
    /// Display the player as "Nickname" and, if Nickname is not set, then display as "FirstName LastName".
    /// </summary>
    NicknameThenFirstLastName,

    /// <summary>
    /// Display the player as "FirstName LastName" and, if FirstName and/or Lastname is missing, then display as "Nickname".
    /// </summary>
    FirstLastNameThenNickname,
}

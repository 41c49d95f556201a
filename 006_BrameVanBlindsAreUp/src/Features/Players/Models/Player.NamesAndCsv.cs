/*
 * Builds Player objects from parsed CSV rows and works out the names shown for a player. FromCsv
 * finds each column's position in the header row and keeps those positions in static fields until
 * a different header list object arrives. It then checks the row, parses a positive id and caps
 * each text field through the single-line or multi-line sanitiser. GetShortName, UpdateDisplayName
 * and GetDisplayName each pick among nickname, first name and last name, with fallbacks when these
 * are blank.
 */
using System;
using System.Collections.Generic;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Players.Models
{
    public partial class Player : XObject, IComparable
    {

        /// <summary>
        /// Characters that make SanitiseSingleLineText rewrite line breaks; IndexOfAny lets fields
        /// without them skip the replace passes.
        /// </summary>
        private static readonly char[] _newlines = new char[] { '\n', '\r' };



        /// <summary>
        /// Returns the first non-blank of Nickname, FirstName and LastName, where whitespace-only
        /// counts as blank; if all three are blank it returns DisplayName as it stands.
        /// </summary>
        public string GetShortName()
        {
            if (!string.IsNullOrWhiteSpace(Nickname))
            {
                return Nickname;
            }
            if (!string.IsNullOrWhiteSpace(FirstName))
            {
                return FirstName;
            }
            if (!string.IsNullOrWhiteSpace(LastName))
            {
                return LastName;
            }
            return DisplayName;
        }




        /// <summary>
        /// Returns null for a blank row, unusable headers, a row too short for a required column,
        /// or a bad id, and logs an error in every case except the blank row. Header positions are
        /// cached across calls, so rows that share one header list object look them up only once.
        /// </summary>
        public static Player FromCsv(PlayerDatabase playerDatabase, List<string> csvHeaders, List<string> csvLine)
        {
            if (!XLog.AssertNotNull(playerDatabase, "playerDatabase")) { return null; }
            if (!XLog.AssertNotNull(csvHeaders,     "csvHeaders"))     { return null; }
            if (!XLog.AssertNotNull(csvLine,        "csvLine"))        { return null; }

            if (csvLine.Count == 0)
            {
                return null; // blank line
            }

            // This is a reference comparison: the IndexOf lookups run again only when a different
            // list object is passed, not when the same list's contents change.
            if (_loadCsvHeaders != csvHeaders)
            {
                _loadCsvHeaders           = csvHeaders;
                _loadCsvIndexPlayerId     = csvHeaders.IndexOf("PlayerId");
                _loadCsvIndexNickname     = csvHeaders.IndexOf("Nickname");
                _loadCsvIndexFirstName    = csvHeaders.IndexOf("FirstName");
                _loadCsvIndexLastName     = csvHeaders.IndexOf("LastName");
                _loadCsvIndexNotes        = csvHeaders.IndexOf("Notes");

                // Notes is left out of this check because that column is optional; a missing Notes
                // header leaves its index at -1, which is handled further down.
                if (_loadCsvIndexPlayerId  < 0 || 
                    _loadCsvIndexNickname  < 0 ||
                    _loadCsvIndexFirstName < 0 || 
                    _loadCsvIndexLastName  < 0)
                {
                    // By this point the bad header list is already cached, so later rows passing
                    // the same list skip this branch; the negative-index test below then rejects
                    // each of those rows.
                    XLog.Error("Invalid headers in Player Database csv file");
                    return null;
                }
            }

            // A row shorter than the header row fails this test, e.g. 3 fields when LastName sits
            // at index 3; the "< 0" tests also catch rows that follow a rejected header list.
            int maxColumnIndex = csvLine.Count - 1;
            if (_loadCsvIndexPlayerId  < 0 || _loadCsvIndexPlayerId  > maxColumnIndex ||
                _loadCsvIndexNickname  < 0 || _loadCsvIndexNickname  > maxColumnIndex ||
                _loadCsvIndexFirstName < 0 || _loadCsvIndexFirstName > maxColumnIndex ||
                _loadCsvIndexLastName  < 0 || _loadCsvIndexLastName  > maxColumnIndex)
            {
                XLog.Error("Invalid data in Player Database csv file");
                return null;
            }

            // Zero, negative and non-numeric ids are rejected, so "0" and "abc" both log and
            // return null; int.TryParse does accept surrounding whitespace, so " 12 " gives id 12.
            if (!int.TryParse(csvLine[_loadCsvIndexPlayerId], out var playerId) || playerId <= 0)
            {
                XLog.Error("Invalid PlayerId ('" + csvLine[_loadCsvIndexPlayerId] + "') in Player Database csv file");
                return null;
            }

            var player = new Player(playerDatabase, playerId);
            // Each name is flattened to one line, trimmed, then cut to 32 characters.
            player.Nickname  = SanitiseSingleLineText(csvLine[_loadCsvIndexNickname],  32);
            player.FirstName = SanitiseSingleLineText(csvLine[_loadCsvIndexFirstName], 32);
            player.LastName  = SanitiseSingleLineText(csvLine[_loadCsvIndexLastName],  32);
            if (_loadCsvIndexNotes < 0 || _loadCsvIndexNotes > maxColumnIndex)
            {
                player.Notes = ""; // notes column is optional in file
            }
            else
            {
                // Notes keep their line breaks and are not trimmed; they are only cut to 250
                // characters.
                player.Notes = SanitiseMultiLineText(csvLine[_loadCsvIndexNotes],    250);
            }


            return player;
        }
        /// <summary>
        /// Null becomes an empty string. Line breaks become spaces, double spaces are collapsed in
        /// one pass, then the text is trimmed and truncated. For example, " A\r\nB " becomes " A  B
        /// ", then " A B ", then "A B". Because there is only one pass, three spaces in a row still
        /// leave two.
        /// </summary>
        private static string SanitiseSingleLineText(string field, int maxLength)
        {
            if (field == null) { return ""; }

            if (field.IndexOfAny(_newlines) != -1)
            {
                field = field.Replace("\n", " ");
                field = field.Replace("\r", " ");
                field = field.Replace("  ", " ");
            }

            field = field.Trim();

            if (field.Length > maxLength)
            {
                field = field.Substring(0, maxLength);
            }

            return field;
        }
        /// <summary>
        /// Null becomes an empty string; otherwise the text is kept unchanged apart from being cut
        /// to maxLength characters.
        /// </summary>
        private static string SanitiseMultiLineText(string field, int maxLength)
        {
            if (field == null) { return ""; }


            if (field.Length > maxLength)
            {
                field = field.Substring(0, maxLength);
            }

            return field;
        }

        /// <summary>
        /// Uses the Nickname format, so DisplayName is the nickname when one is set, else the first
        /// and/or last name, else the generated name built from the id.
        /// </summary>
        private void UpdateDisplayName()
        {
            var displayName = GetDisplayName(PlayerNameFormat.Nickname);
            DisplayName = displayName;
        }


        /// <summary>
        /// Each format returns its preferred name when that is non-blank and otherwise falls back
        /// to GetBestDisplayName. That fallback tries the nickname, then first and/or last name,
        /// then "Player" plus the id, e.g. "Player7" for PlayerId 7, so the result is never null.
        /// </summary>
        public string GetDisplayName(PlayerNameFormat playerNameFormat)
        {
            string GetBestDisplayName()
            {
                // nickname takes first preference as the display name, then first/lastname, then the default player name

                var nickname = Nickname;
                if (!string.IsNullOrWhiteSpace(nickname))
                {
                    return nickname;
                }

                var firstAndOrLastName = GetFirstAndOrLastName();
                if (!string.IsNullOrWhiteSpace(firstAndOrLastName))
                {
                    return firstAndOrLastName;
                }

                return "Player" + PlayerId.ToString();
            }

            string GetFirstAndOrLastName()
            {
                var firstName = FirstName;
                var lastName = LastName;

                // Both parts are joined by one space, e.g. "A" and "B" give "A B"; null means
                // neither part is usable.
                if (!string.IsNullOrWhiteSpace(firstName) && !string.IsNullOrWhiteSpace(lastName))
                {
                    return firstName + " " + lastName;
                }
                if (!string.IsNullOrWhiteSpace(firstName))
                {
                    return firstName;
                }
                if (!string.IsNullOrWhiteSpace(lastName))
                {
                    return lastName;
                }
                return null;
            }


            switch (playerNameFormat)
            {
                // Any unrecognised enum value is handled like the Nickname format.
                default:
                case PlayerNameFormat.Nickname:
                    {
                        var nickname = Nickname;
                        if (string.IsNullOrWhiteSpace(nickname))
                        {
                            return GetBestDisplayName();
                        }
                        return nickname;
                    }
                case PlayerNameFormat.FirstLastName:
                    {
                        var firstAndOrLastName = GetFirstAndOrLastName();
                        if (string.IsNullOrWhiteSpace(firstAndOrLastName))
                        {
                            return GetBestDisplayName();
                        }
                        return firstAndOrLastName;
                    }
                case PlayerNameFormat.FirstNameOnly:
                    {
                        var firstName = FirstName;
                        if (string.IsNullOrWhiteSpace(firstName))
                        {
                            return GetBestDisplayName();
                        }
                        return firstName;
                    }
            }
        }
    }
}

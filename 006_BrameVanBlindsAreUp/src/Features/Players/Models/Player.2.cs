using System;
using System.Collections.Generic;
using XLib;
using XLib.Json;

namespace BrameVan.BlindsAreUp.Features.Players.Models
{
    public partial class Player : XObject, IComparable
    {
        /// <summary>
        /// True while the constructor runs, so initial property sets neither rebuild the display
        /// name nor report an edit.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Cached CSV row, cleared whenever a saved field changes and rebuilt on next read.
        /// </summary>
        private List<string> _csvLine;

        private static List<string> _csvHeaders;

        /// <summary>
        /// Column indexes are cached per header list instance, so a file's rows reuse one lookup; a
        /// different list triggers a fresh lookup.
        /// </summary>
        private static List<string> _loadCsvHeaders = null;
        private static int _loadCsvIndexPlayerId = -1;
        private static int _loadCsvIndexNickname = -1;
        private static int _loadCsvIndexFirstName = -1;
        private static int _loadCsvIndexLastName = -1;
        private static int _loadCsvIndexNotes = -1;

        private static readonly char[] _newlines = new char[] { '\n', '\r' };

        public Player(PlayerDatabase playerDatabase, int playerId)
        {
            // Set before the properties so OnPropertyChanged skips the edit notification during
            // construction.
            _loading = true;

            PlayerDatabase = playerDatabase;
            PlayerId       = playerId;
            IsEditing      = false;
            IsDeleted      = false;
            // Default name, e.g. id 7 gives "Player7", used until a real name is set.
            DisplayName    = Name = "Player" + playerId.ToString();

            _loading = false;
        }

        public bool IsEditing
        {
            get { return Get(false); }
            set { Set(value); }
        }
        public bool IsDeleted
        {
            set { Set(value); }
        }
        public string Nickname
        {
            get { return GetString(); }
            set { Set(value); }
        }
        public string FirstName
        {
            get { return GetString(); }
            set { Set(value); }
        }
        public string LastName
        {
            get { return GetString(); }
            set { Set(value); }
        }
        public string Notes
        {
            get { return GetString(); }
            set { Set(value); }
        }

        public string DisplayName
        {
            get { return GetString(); }
            private set { Set(value); }
        }
        /// <summary>
        /// Name fields rebuild DisplayName and the CSV cache; the database is told of an edit only
        /// for saved fields, outside construction, while IsEditing is true.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            bool playerChanged = false;
            switch (propertyName)
            {
                case "Nickname":
                case "FirstName":
                case "LastName":
                    // During construction DisplayName is set directly, so recomputing it here is
                    // skipped.
                    if (!_loading)
                    {
                        UpdateDisplayName();
                    }
                    UpdateCsvLine();
                    playerChanged = true;
                    break;
                case "Notes":
                    UpdateCsvLine();
                    playerChanged = true;
                    break;
            }
            base.OnPropertyChanged(propertyName);
            if(!_loading && playerChanged && IsEditing)
            {
                 PlayerDatabase.OnPlayerDetailsEdited(this);
            }
        }



        /// <summary>
        /// First non-blank of nickname, first name, last name; otherwise DisplayName.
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



        public static List<string> CsvHeaders
        {
            get
            {
                if (_csvHeaders == null)
                {
                    _csvHeaders = new List<string>
                    {
                        "PlayerId",
                        "Nickname",
                        "FirstName",
                        "LastName",
                        "Notes"
                    };
                }
                return _csvHeaders;
            }
        }

        /// <summary>
        /// Order matches CsvHeaders; the same list is returned until a field changes.
        /// </summary>
        public List<string> CsvLine
        {
            get
            {
                if (_csvLine == null)
                {
                    var line = new List<string>();

                    line.Add(PlayerId.ToString());
                    line.Add(Nickname);
                    line.Add(FirstName);
                    line.Add(LastName);
                    line.Add(Notes);

                    _csvLine = line;
                }
                return _csvLine;
            }
        }

        private void UpdateCsvLine()
        {
            _csvLine = null; // update lazily
        }




        /// <summary>
        /// Returns null for a blank row or for bad headers, columns or id; the error is logged
        /// except for a blank row.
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

            // Reference comparison: the lookup reruns only when a different header list object is
            // passed.
            if (_loadCsvHeaders != csvHeaders)
            {
                _loadCsvHeaders           = csvHeaders;
                _loadCsvIndexPlayerId     = csvHeaders.IndexOf("PlayerId");
                _loadCsvIndexNickname     = csvHeaders.IndexOf("Nickname");
                _loadCsvIndexFirstName    = csvHeaders.IndexOf("FirstName");
                _loadCsvIndexLastName     = csvHeaders.IndexOf("LastName");
                _loadCsvIndexNotes        = csvHeaders.IndexOf("Notes");

                // Notes is left out of this check because the notes column is optional.
                if (_loadCsvIndexPlayerId  < 0 || 
                    _loadCsvIndexNickname  < 0 ||
                    _loadCsvIndexFirstName < 0 || 
                    _loadCsvIndexLastName  < 0)
                {
                    XLog.Error("Invalid headers in Player Database csv file");
                    // The failed headers stay cached, so later rows with the same list skip this
                    // check and are caught by the range check below.
                    return null;
                }
            }

            int maxColumnIndex = csvLine.Count - 1;
            // A short row missing a required column is rejected rather than indexed out of range.
            if (_loadCsvIndexPlayerId  < 0 || _loadCsvIndexPlayerId  > maxColumnIndex ||
                _loadCsvIndexNickname  < 0 || _loadCsvIndexNickname  > maxColumnIndex ||
                _loadCsvIndexFirstName < 0 || _loadCsvIndexFirstName > maxColumnIndex ||
                _loadCsvIndexLastName  < 0 || _loadCsvIndexLastName  > maxColumnIndex)
            {
                XLog.Error("Invalid data in Player Database csv file");
                return null;
            }

            // Ids must be positive; zero, negatives or non-numbers reject the row.
            if (!int.TryParse(csvLine[_loadCsvIndexPlayerId], out var playerId) || playerId <= 0)
            {
                XLog.Error("Invalid PlayerId ('" + csvLine[_loadCsvIndexPlayerId] + "') in Player Database csv file");
                return null;
            }

            var player = new Player(playerDatabase, playerId);
            // Names are capped at 32 characters and notes at 250.
            player.Nickname  = SanitiseSingleLineText(csvLine[_loadCsvIndexNickname],  32);
            player.FirstName = SanitiseSingleLineText(csvLine[_loadCsvIndexFirstName], 32);
            player.LastName  = SanitiseSingleLineText(csvLine[_loadCsvIndexLastName],  32);
            if (_loadCsvIndexNotes < 0 || _loadCsvIndexNotes > maxColumnIndex)
            {
                player.Notes = ""; // notes column is optional in file
            }
            else
            {
                player.Notes = SanitiseMultiLineText(csvLine[_loadCsvIndexNotes],    250);
            }


            return player;
        }
        /// <summary>
        /// Newlines become spaces, then the result is trimmed and cut to maxLength; null becomes
        /// "".
        /// </summary>
        private static string SanitiseSingleLineText(string field, int maxLength)
        {
            if (field == null) { return ""; }

            if (field.IndexOfAny(_newlines) != -1)
            {
                field = field.Replace("\n", " ");
                field = field.Replace("\r", " ");
                // Only one pass, so three or more spaces in a row shrink but may not collapse to
                // one.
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
        /// Newlines are kept; the text is only cut to maxLength, with null becoming "".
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

        private void UpdateDisplayName()
        {
            var displayName = GetDisplayName(PlayerNameFormat.Nickname);
            DisplayName = displayName;
        }


        /// <summary>
        /// Returns the requested format, falling back to nickname, then first/last name, then
        /// "Player" plus the id; never null or blank.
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

                // Both present gives "Ann Lee"; only one gives that name alone.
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
                // Unknown formats behave like Nickname.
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

        public static int OrderByPlayerId(Player a, Player b)
        {
            return a.PlayerId.CompareTo(b.PlayerId);
        }

        /// <summary>
        /// Sorts case-insensitively by display name; non-players sort before this player.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is Player other)) { return 1; }
            return string.Compare(DisplayName, other.DisplayName, ignoreCase: true);
        }
    }
}

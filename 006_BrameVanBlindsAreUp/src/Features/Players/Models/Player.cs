/*
 * Holds one player's names, notes and numbered flags as observable properties, and keeps two
 * cached values built from them: a CSV row and lowercase search text. Each cache is set to null
 * when a property it depends on changes and is rebuilt on the next read. OnPropertyChanged also
 * recomputes the display names through PlayerNameUtils and, for a player the user is editing,
 * tells the owning PlayerDatabase about the edit. FromCsv builds players row by row from a shared
 * header list, keeping the column positions in static fields that all calls share.
 */
using System;
using System.Collections.Generic;
using System.Text;
using XLib;

namespace BrameVan.BlindsAreUp.Features.Players.Models
{
	public partial class Player : XObject, IComparable
	{
		/// <summary>
		/// May be null; IsInDatabase reports this, and edit notifications use ?. so a player with
		/// no database never reports edits.
		/// </summary>
		private readonly PlayerDatabase PlayerDatabase;
		public readonly int PlayerId;
		/// <summary>
		/// Flag ids; only ids 1 to 3 are written to and read from CSV. Changes to this collection
		/// clear the CSV cache through OnFlagsChanged.
		/// </summary>
		public readonly XCollection<int> Flags = new XCollection<int>();
		private static List<string> _csvHeaders;
		/// <summary>
		/// Null means stale; the CsvLine getter rebuilds it.
		/// </summary>
		private List<string> _csvLine;
		private string _searchableNameText;
		/// <summary>
		/// True only while the constructor runs, so the property sets there neither recompute
		/// display names nor report edits.
		/// </summary>
		private bool _loading = true;

		public Player(PlayerDatabase playerDatabase, int playerId)
		{
			this.PlayerDatabase = playerDatabase;
			this.PlayerId = playerId;
			this.IsEditing = false;
			this.IsDeleted = false;
			// For example, id 7 gives "Player7" as a placeholder name until real names are set.
			this.ScreenDisplayName = this.Name = "Player" + playerId.ToString();
			this.DisplayName = this.ScreenDisplayName;
			// With no database the format falls back to FirstLastName.
			this.ScreenPlayerNameFormat = (playerDatabase != null ? playerDatabase.ListPlayerNameFormat : PlayerNameFormat.FirstLastName);

			this.Flags.CollectionChanged += (s, e) => {
				OnFlagsChanged();
			};
			// Cleared last, after every property set above has already run its change handling.
			_loading = false;
		}

		public bool IsInDatabase {
			get { return (this.PlayerDatabase != null); }
		}

		// True if the player is user edited (rather than automatically added to the database, after the player was entered on a watch)
		public bool IsEditing {
			get { return Get(false); }
			set { Set(value); }
		}

		// When editing, set to true when the user marks it as deleted, but hasn't yet applies the edit (which actually deletes it)
		public bool IsDeleted {
			get { return Get(false); }
			set { Set(value); }
		}

		public string Nickname {
			get { return GetString(""); }
			set { Set(value); }
		}

		public string FirstName {
			get { return GetString(""); }
			set { Set(value); }
		}

		public string LastName {
			get { return GetString(""); }
			set { Set(value); }
		}

		public string Notes {
			get { return GetString(""); }
			set { Set(value); }
		}

		public PlayerNameFormat ScreenPlayerNameFormat {
			get { return Get(PlayerNameFormat.Nickname); }
			set { Set(value); }
		}

		public string DisplayName {
			get { return GetString(""); }
			private set { Set(value); }
		}

		public string ScreenDisplayName {
			get { return GetString(""); }
			private set { Set(value); }
		}

		/// <summary>
		/// Caches are cleared before base.OnPropertyChanged runs, so anything reacting to the
		/// change reads fresh CsvLine and SearchableNameText values.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			bool somethingChanged = false;
			switch (propertyName) {
			case "Nickname":
			case "FirstName":
			case "LastName":
				if (!_loading) {
					UpdateDisplayNames();
				}
				// Runs even while loading, unlike the display-name update above it.
				UpdateCsvLine();
				UpdateSearchableText();
				somethingChanged = true;
				break;
			case "Notes":
				UpdateCsvLine();
				UpdateSearchableText();
				somethingChanged = true;
				break;
			// A format change only affects display names, not the CSV or search data, so
			// somethingChanged stays false and no edit is reported.
			case "ScreenPlayerNameFormat":
				if (!_loading) {
					UpdateDisplayNames();
				}
				break;
			}

			base.OnPropertyChanged(propertyName);

			// Only players marked as user edited report edits; players added automatically stay
			// silent.
			if (!_loading && somethingChanged && this.IsEditing) {
				this.PlayerDatabase?.OnPlayerDetailsEdited(this);
			}
		}

		/// <summary>
		/// Flag changes come through the collection event rather than a property change, so they
		/// need their own cache clear and edit report.
		/// </summary>
		private void OnFlagsChanged()
		{
			UpdateCsvLine();
			if (!_loading && this.IsEditing) {
				this.PlayerDatabase?.OnPlayerDetailsEdited(this);
			}
		}

		public string GetShortScreenName()
		{
			return PlayerNameUtils.GetShortName(this.ScreenPlayerNameFormat, this.Nickname, this.FirstName, this.LastName);
		}

		public void GetScreenNames(out string name1, out string name2)
		{
			PlayerNameUtils.FormatNames(this.ScreenPlayerNameFormat, this.Nickname, this.FirstName, this.LastName, out name1, out name2);
		}
		public void GetScreenNames(PlayerNameFormat format, out string name1, out string name2)
		{
			PlayerNameUtils.FormatNames(format, this.Nickname, this.FirstName, this.LastName, out name1, out name2);
		}

		/// <summary>
		/// If FormatNames returns name1 "A" and name2 "B", the result is "A (B)". A null name2
		/// gives just name1, and a null name1 gives "".
		/// </summary>
		public string GetAllNames()
		{
			string name1, name2;
			// If we change to a FirstLastNickname flag, we can adjust this to show both
			PlayerNameUtils.FormatNames(PlayerNameFormat.FirstLastNameThenNickname, this.Nickname, this.FirstName, this.LastName, out name1, out name2);
			if (name2 != null) {
				return (name1 + " (" + name2 + ")").Trim();
			}
			return (name1 ?? "").Trim();
		}

		// ---- CSV ------------------------------------------------------

		private static List<string> _loadCsvHeaders = null;
		/// <summary>
		/// Column positions found for the list held in _loadCsvHeaders; -1 until a header list has
		/// been seen.
		/// </summary>
		private static int _loadCsvIndexPlayerId = -1;
		private static int _loadCsvIndexNickname = -1;
		private static int _loadCsvIndexFirstName = -1;
		private static int _loadCsvIndexLastName = -1;
		private static int _loadCsvIndexNotes = -1;

		/// <summary>
		/// Built once and then shared. Column order matches CsvLine: five fields, then Flag1 to
		/// Flag3.
		/// </summary>
		public static List<string> CsvHeaders
		{
			get {
				if (_csvHeaders == null) {
					List<string> list = new List<string>();
					list.Add(nameof(PlayerId));
					list.Add(nameof(Nickname));
					list.Add(nameof(FirstName));
					list.Add(nameof(LastName));
					list.Add(nameof(Notes));
					for (int flagId = 1; flagId <= 3; flagId++) {
						list.Add("Flag" + flagId.ToString());
					}
					_csvHeaders = list;
				}
				return _csvHeaders;
			}
		}

		/// <summary>
		/// Cached until a name, notes or flag change. For example, Flags {2} gives flag columns "",
		/// "Y", "".
		/// </summary>
		public List<string> CsvLine
		{
			get {
				if (_csvLine == null) {
					List<string> line = new List<string>();
					line.Add(this.PlayerId.ToString());
					line.Add(this.Nickname);
					line.Add(this.FirstName);
					line.Add(this.LastName);
					line.Add(this.Notes);
					for (int flagId = 1; flagId <= 3; flagId++) {
						line.Add(this.Flags.Contains(flagId) ? "Y" : "");
					}
					_csvLine = line;
				}
				return _csvLine;
			}
		}

		private void UpdateCsvLine()
		{
			_csvLine = null;
		}

		/// <summary>
		/// Nickname, first and last name, one per line, lowercased and cached until a name changes.
		/// </summary>
		public string SearchableNameText
		{
			get {
				if (_searchableNameText == null) {
					var sb = new StringBuilder();
					sb.AppendLine(this.Nickname);
					sb.AppendLine(this.FirstName);
					sb.AppendLine(this.LastName);
					_searchableNameText = sb.ToString().ToLower();
				}
				return _searchableNameText;
			}
		}

		private void UpdateSearchableText()
		{
			_searchableNameText = null;
		}

		/// <summary>
		/// Only the id and the three name columns are required; Notes and the Flag columns are
		/// optional.
		/// </summary>
		public static bool IsValidCsvHeaderList(List<string> csvHeaders)
		{
			return (csvHeaders != null && csvHeaders.Count > 0 && csvHeaders.Contains("PlayerId")
				&& csvHeaders.Contains("Nickname") && csvHeaders.Contains("FirstName") && csvHeaders.Contains("LastName"));
		}

		/// <summary>
		/// Returns null with error set when the headers, row length or PlayerId are bad. It returns
		/// null with error left null when an argument is null or the row is empty.
		/// </summary>
		public static Player FromCsv(PlayerDatabase playerDatabase, List<string> csvHeaders, List<string> csvLine, out string error)
		{
			error = null;

			if (!XLog.AssertNotNull(playerDatabase, "playerDatabase", "FromCsv") ||
				!XLog.AssertNotNull(csvHeaders, "csvHeaders", "FromCsv") ||
				!XLog.AssertNotNull(csvLine, "csvLine", "FromCsv")) {
				return null;
			}

			if (csvLine.Count == 0) {
				return null;
			}

			// Getting column indices is more efficient than by doing a string search for each for each row
			if (_loadCsvHeaders != csvHeaders) { // use pointer comparison for this class instance
				_loadCsvHeaders = csvHeaders;
				_loadCsvIndexPlayerId = csvHeaders.IndexOf("PlayerId");
				_loadCsvIndexNickname = csvHeaders.IndexOf("Nickname");
				_loadCsvIndexFirstName = csvHeaders.IndexOf("FirstName");
				_loadCsvIndexLastName = csvHeaders.IndexOf("LastName");
				_loadCsvIndexNotes = csvHeaders.IndexOf("Notes");

				if (_loadCsvIndexPlayerId < 0 || _loadCsvIndexNickname < 0 || _loadCsvIndexFirstName < 0 || _loadCsvIndexLastName < 0) {
					error = "Invalid headers in Player Database csv file";
					XLog.Error(error);
					return null;
				}
			}

			// Rows too short to hold any required column are rejected.
			int lastCsvIndex = (csvLine.Count - 1);
			if (_loadCsvIndexPlayerId < 0 || _loadCsvIndexPlayerId > lastCsvIndex
				|| _loadCsvIndexNickname < 0 || _loadCsvIndexNickname > lastCsvIndex
				|| _loadCsvIndexFirstName < 0 || _loadCsvIndexFirstName > lastCsvIndex
				|| _loadCsvIndexLastName < 0 || _loadCsvIndexLastName > lastCsvIndex) {
				error = "Invalid data in Player Database csv file";
				XLog.Error(error);
				return null;
			}

			// The id must parse as an int greater than zero; "0", "-3" and "abc" all fail.
			if (!int.TryParse(csvLine[_loadCsvIndexPlayerId], out int playerId) || playerId <= 0) {
				error = "Invalid PlayerId ('" + csvLine[_loadCsvIndexPlayerId] + "') in Player Database csv file";
				XLog.Error(error);
				return null;
			}

			var player = new Player(playerDatabase, playerId);
			// The maximum lengths passed here are 32 for names and 250 for notes.
			player.Nickname = SanitiseSingleLineText(csvLine[_loadCsvIndexNickname], 32);	// matches PlayerDetailsView maxLength
			player.FirstName = SanitiseSingleLineText(csvLine[_loadCsvIndexFirstName], 32);
			player.LastName = SanitiseSingleLineText(csvLine[_loadCsvIndexLastName], 32);
			if (_loadCsvIndexNotes >= 0 && _loadCsvIndexNotes <= lastCsvIndex) {
				player.Notes = SanitiseMultiLineText(csvLine[_loadCsvIndexNotes], 250); // matches PlayerDetailsView maxLength
			} else {
				player.Notes = "";
			}

			// Flag columns are looked up on every row, not cached. Only "Y" or "y" sets a flag;
			// any other value, or a missing column, leaves it unset.
			for (int flagId = 1; flagId <= 3; flagId++) {
				string flagHeader = "Flag" + flagId.ToString();
				int flagColumn = csvHeaders.IndexOf(flagHeader);
				if (flagColumn >= 0 && flagColumn <= lastCsvIndex) {
					string flagValue = csvLine[flagColumn];
					if (flagValue == "Y" || flagValue == "y") {
						player.Flags.Add(flagId);
					}
				}
			}

			return player;
		}

		/// <summary>
		/// DisplayName keeps only the first name line; ScreenDisplayName joins both lines.
		/// </summary>
		private void UpdateDisplayNames()
		{
			string name1, name2;
			this.GetScreenNames(out name1, out name2);
			this.DisplayName = name1;
			this.ScreenDisplayName = GetScreenDisplayName();
		}

		/// <summary>
		/// For example, name1 "Ann", name2 "Lee" and entryNum 2 give "Ann [2]\nLee". An empty name2
		/// leaves a trailing newline, which Trim removes.
		/// </summary>
		public string GetScreenDisplayName(int entryNum = -1)
		{
			string name1, name2;
			this.GetScreenNames(out name1, out name2);
			if (entryNum >= 1) {
				name1 = name1 + " [" + entryNum.ToString() + "]";
			}
			return (name1 + "\n" + name2).Trim();
		}

		/// <summary>
		/// A null or empty search always returns false. Matching ignores case, so the lowercased
		/// cache matches mixed-case input.
		/// </summary>
		public bool NamesOrNotesContain(string search, bool andInPlayerNotes = true)
		{
			if (!string.IsNullOrEmpty(search)) {
				if (this.SearchableNameText.IndexOf(search, StringComparison.OrdinalIgnoreCase) != -1) {
					return true;
				}
				if (andInPlayerNotes && this.Notes.IndexOf(search, StringComparison.OrdinalIgnoreCase) != -1) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Comparison delegates, usable with List.Sort. OrderByDisplayName uses the default string
		/// CompareTo, which is culture-sensitive.
		/// </summary>
		public static int OrderByPlayerId(Player a, Player b)
		{
			return a.PlayerId.CompareTo(b.PlayerId);
		}

		public static int OrderByDisplayName(Player a, Player b)
		{
			return a.DisplayName.CompareTo(b.DisplayName);
		}

		// For IComparable
		public int CompareTo(object obj)
		{
			Player player;
			if (obj != null && (player = obj as Player) != null) {
				return string.Compare(this.ScreenDisplayName, player.ScreenDisplayName, ignoreCase: true);
			}
			return 1;
		}
	}
}

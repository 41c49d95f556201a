/*
 * Shows a player's name on up to two lines, with an info line and an error line below, in a
 * four-row table layout. The names come from PlayerObject through
 * PlayerNameUtils.GetNamesForTwoLines. A PlayerEntry can add a finish position in front and an
 * entry number after. Without a PlayerObject, DisplayName is shown instead, with a not-found error
 * when PlayerId is not -1. Change events from the player object and the entry feed into
 * UpdatePlayerNames, and Dispose detaches the entry handler and every binding.
 */
using System;
using System.Drawing;
using Gartario;
using BrameVan.BlindsAreUp.Features.PlayerTracking.Models;
using XLib;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Features.Players.Views
{
	/// <summary>
	/// Display player name(s). In the two line format, name1 is first line and name2 is the second line.
	/// Whether they are in one or two lines is determined by PlayerNameUtils.
	/// If InfoLine is set, it is displayed below the player names in a smallish font.
	/// </summary>
	public class PlayerNameView : XTableLayoutView, IDisposable
	{
		// For referencing when unbinding
		private XObject _playerObject;

		private XTextView _txtPlayerName1;
		private XTextView _txtPlayerName2;
		private XTextView _txtInfo;
		private XTextView _txtError;

		/// <summary>
		/// Set once in the constructor; SmallFontSize is 90% of the starting font size, for example
		/// 10 gives 9.
		/// </summary>
		public readonly float NormalFontSize;
		public readonly float  SmallFontSize;

		public PlayerNameView(XObject playerObject = null, int playerId = -1, string displayName = "", PlayerEntry playerEntry = null,
			bool showPlayerEntryPosition = false)
		{
			this.PlayerObject = playerObject;
			this.PlayerId = playerId;
			this.DisplayName = displayName;
			this.PlayerEntry = playerEntry;
			this.PlayerNameError = "";
			this.HasPlayerNameError = false;
			this.ShowPlayerEntryPosition = showPlayerEntryPosition;

			// Must run before InitView, which uses SmallFontSize for the lower rows.
			this.NormalFontSize = this.FontSize;
			this.SmallFontSize = (this.NormalFontSize * 0.9f);

			InitView();

			// Any of these three changing reattaches the PropertyChanged handler and redraws.
			this.Bind("PlayerObject", OnPlayerObjectChanged);
			this.Bind("PlayerId", OnPlayerObjectChanged);
			this.Bind("DisplayName", OnPlayerObjectChanged);
			OnPlayerObjectChanged();

			// Can get update when mailing list changes if player is not in database
			if (this.PlayerEntry != null) {
				// PlayerEntry has a private setter and is only set in the constructor, so this
				// subscription matches the removal in Dispose.
				this.PlayerEntry.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(PlayerEntry_PropertyChanged);
			}

			// BindAndRunNow runs the action once now and again whenever PlayerNameError changes.
			BindAndRunNow("PlayerNameError", () => {
				this.HasPlayerNameError = !string.IsNullOrWhiteSpace(this.PlayerNameError);
			});

			BindAndRunNow("ShowPlayerEntryPosition", UpdatePlayerNames);
		}

		public void Dispose()
		{
			if (this.PlayerEntry != null) {
				this.PlayerEntry.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(PlayerEntry_PropertyChanged);
			}
			UnbindAll();
			this.Clear();
		}

		~PlayerNameView() { }

		public XObject PlayerObject {
			get { return Get<XObject>(null); }
			set { Set(value); }
		}

		// This is used for showing the EntryIndex (to distinguish if they rebought) and the FinishPosition
		// Rather than create another XObject style class, I've added it here so it updates if either of those change.
		public PlayerEntry PlayerEntry {
			get { return Get<PlayerEntry>(null); }
			private set { Set(value); }
		}

		public int PlayerId {
			get { return Get<int>(-1); }
			set { Set(value); }
		}

		public string DisplayName {
			get { return GetString(""); }
			set { Set(value); }
		}

		public string PlayerNameError {
			get { return GetString(""); }
			private set { Set(value); }
		}

		public bool HasPlayerNameError {
			get { return GetBool(false); }
			private set { Set(value); }
		}

		public bool ShowPlayerEntryPosition {
			get { return GetBool(false); }
			set { Set(value); }
		}

		public string InfoLine {
			get { return GetString(""); }
			set { Set(value); }
		}

		/// <summary>
		/// Pass-through settings for the child text views, which InitView creates in the
		/// constructor.
		/// </summary>
		public bool Name1Bold {
			get { return _txtPlayerName1.BoldFont; }
			set { _txtPlayerName1.BoldFont = value; }
		}

		public Color Name1Color {
			get { return _txtPlayerName1.ForeColor; }
			set { _txtPlayerName1.ForeColor = value; }
		}

		public Color Name2Color {
			get { return _txtPlayerName2.ForeColor; }
			set { _txtPlayerName2.ForeColor = value; }
		}

		private void InitView()
		{
			_txtPlayerName1 = new XTextView();
			_txtPlayerName1.PaddingAll = 0;
			_txtPlayerName1.TextAlign = XContentAlignment.MiddleLeft;
			_txtPlayerName1.WordWrap = false;
			_txtPlayerName1.BoldFont = true;

			_txtPlayerName2 = new XTextView();
			_txtPlayerName2.FontSize = this.SmallFontSize;
			_txtPlayerName2.PaddingAll = 0;
			_txtPlayerName2.TextAlign = XContentAlignment.MiddleLeft;
			_txtPlayerName2.WordWrap = false;

			_txtInfo = new XTextView();
			_txtInfo.PaddingAll = 0;
			_txtInfo.FontSize = this.SmallFontSize;
			_txtInfo.BindTextTo(this, "InfoLine");
			// The info row is hidden whenever InfoLine is null or empty.
			_txtInfo.BindVisibleTo(this, "InfoLine", XConverters.StringNotNullOrEmpty);

			_txtError = new XTextView();
			_txtError.PaddingAll = 0;
			_txtError.FontSize = SmallFontSize;
			_txtError.ForeColor = Theme.ErrorTextColor;
			_txtError.BindToSource("Text", this, "PlayerNameError");
			_txtError.BindToSource("Visible", this, "HasPlayerNameError");

			WidthFillParent = true;
			// SetCellView will insert a row if it needs to
			SetCellView(0, 0, _txtPlayerName1);
			SetCellView(1, 0, _txtPlayerName2);
			SetCellView(2, 0, _txtInfo);
			SetCellView(3, 0, _txtError);
		}

		/// <summary>
		/// Works out both lines and the error text first, then applies them inside one layout
		/// suspend.
		/// </summary>
		private void UpdatePlayerNames()
		{
			int _playerId = this.PlayerId;
			string displayName = this.DisplayName ?? "";
			string name1, name2;
			string playerNameError = "";
			if (this.PlayerObject != null) {
				PlayerNameUtils.GetNamesForTwoLines(this.PlayerObject, out name1, out name2);

				PlayerEntry playerEntry = this.PlayerEntry;
				if (playerEntry != null) {
					// For example, FinishPosition 3 and name1 "Ann" give "3) Ann" before any entry
					// number is appended.
					if (this.ShowPlayerEntryPosition && playerEntry.IsKnockedOut) {
						name1 = playerEntry.FinishPosition.ToString() + ") " + name1;
					}
					playerEntry.AppendEntryNumIfNeeded(ref name1);
				}
			} else {
				name1 = displayName;
				name2 = "";
				// -1 means no id was given, so no error is shown.
				if (_playerId != -1) {
					playerNameError = $"Player not found (PlayerId = {_playerId})";
				}
			}

			SuspendLayout();

			_txtPlayerName1.Text = name1;
			_txtPlayerName1.Visible = !string.IsNullOrWhiteSpace(name1);

			_txtPlayerName2.Text = name2;
			bool isName2Empty = string.IsNullOrWhiteSpace(name2); // We can only apply one font size
			_txtPlayerName2.Visible = !isName2Empty;
			// A single line uses the normal size. When a second line is present, both lines use
			// the small size.
			_txtPlayerName1.FontSize = isName2Empty ? this.NormalFontSize : this.SmallFontSize;

			this.PlayerNameError = playerNameError;

			// Allow an empty string to be set for the Text property
			this.Text = (name1 + " " + name2).Trim();

			ResumeLayout();
		}

		/// <summary>
		/// Detaches from the previously watched object before attaching to the new one, so only one
		/// object is watched at a time.
		/// </summary>
		private void OnPlayerObjectChanged()
		{
			if (_playerObject != null) {
				_playerObject.PropertyChanged -= _playerObject_PropertyChanged;
			}
			_playerObject = this.PlayerObject;
			if (_playerObject != null) {
				_playerObject.PropertyChanged += _playerObject_PropertyChanged;
			}
			UpdatePlayerNames();
		}

		private void _playerObject_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (!XLog.AssertNotNull(_playerObject, "_playerObject", "_playerObject_PropertyChanged")) {
				return;
			}

			// Only name and format changes trigger a redraw.
			switch (e.PropertyName) {
			case "Nickname":
			case "FirstName":
			case "LastName":
			case "DisplayName":
			case "ScreenPlayerNameFormat":
				UpdatePlayerNames();
				break;
			}
		}

		private void PlayerEntry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName) {
			case "EntryIndex":
			case "FinishPosition":
			case "IsKnockedOut":
				UpdatePlayerNames();
				break;
			}
		}
	}
}

/*
 * Holds a player record owned by a PlayerDatabase and identified by a fixed id, with the nickname
 * and name both starting as "Player N". Any property change reports to the database, which
 * schedules a save, unless Loading is set or the property is PlayerEntry. Players sort by
 * nickname.
 */
using System;

using XLib;

namespace BrameVan.BlindsAreUp.Models.Players
{
	//============================================================================
	public class Player : XObject, IComparable
	{
		//----------------------------------------------------------------------------
		public readonly PlayerDatabase PlayerDatabase;
		public readonly int PlayerId;

		//----------------------------------------------------------------------------
		public bool Loading;

		//----------------------------------------------------------------------------
		public Player(PlayerDatabase playerDatabase, int playerId)
		{
			PlayerDatabase = playerDatabase;
			PlayerId = playerId;
			Nickname = Name = "Player " + playerId.ToString();
		}

		//----------------------------------------------------------------------------
		public string Nickname
		{
			get { return GetString(""); }
			set { Set(value); }
		}
		public override string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}
		public PlayerEntry PlayerEntry
		{
			get { return Get<PlayerEntry>(null); }
			set { Set(value); }
		}

		//----------------------------------------------------------------------------
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);

			// Changes to PlayerEntry never trigger a database save, and nothing is reported while
			// Loading is true.
			if (!Loading && propertyName != "PlayerEntry")
				PlayerDatabase?.PlayerUpdated(this);
		}

		//----------------------------------------------------------------------------
		public int CompareTo(Object obj)
		{
			Player other;
			// A null or non-Player argument returns 1, placing it before this player.
			if (obj == null || (other = obj as Player) == null)
				return 1;
			// A culture-sensitive comparison of nicknames, so players with equal nicknames compare
			// as equal.
			return Nickname.CompareTo(other.Nickname);
		}
	}
}

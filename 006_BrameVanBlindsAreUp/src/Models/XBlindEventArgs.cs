using System;

namespace BrameVan.BlindsAreUp.Models
{
	public class XBlindEventArgs : EventArgs
	{
		public int Level;
		public bool BreakAddedRemoved;
		public bool LevelLengthChanged;

		/**
		 * This event fires when a level is added to the schedule, changes or the break property of a level is added or removed
		 */
		public XBlindEventArgs(int level, bool breakAddedRemoved = false, bool levelLengthChanged = false)
		{
			Level = level;
			BreakAddedRemoved = breakAddedRemoved;
			LevelLengthChanged = levelLengthChanged;
		}
	}
}

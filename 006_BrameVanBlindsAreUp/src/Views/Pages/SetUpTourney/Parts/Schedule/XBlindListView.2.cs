using System;
using System.Drawing;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Views.Chips;
using BrameVan.BlindsAreUp.Views.Money;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Pages.SetUpTourney.Parts.Schedule
{
	public partial class XBlindListView : XListView
	{
		public event XVoidMethod SelectedBlindsItemChanged;

		public XBlindListView(String name)
			: base(name)
		{
			this.BackColor = Theme.ControlsBackColorDark;
			this.Borders = new XThickness(0, 0, 1, 0);
			this.BorderColor = Theme.LightBorderColor;

			// Rebuild the list whenever the choice between schedule lengths and the default
			// changes.
			this.Bind("UseScheduleLevelLengths", this.SyncBlindsList, false);
		}

		public XBlindSchedule Schedule
		{
			get { return _schedule; }

			set
			{
				_schedule = value;
				SyncBlindsList();
			}
		}

		public XBlind SelectedBlind
		{
			get
			{
				var item = this.SelectedItem;
				if(item == null) return null;
				return item["Blind"] as XBlind;
			}
		}

		public BlindsItemType SelectedBlindsItemType
		{
			get
			{
				var blindsListItem = this.SelectedItem as XBlindsListItemView;
				if(blindsListItem != null)
					return blindsListItem.ItemType;

				return BlindsItemType.None;
			}
		}

		protected override void OnItemSelected(XView view)
		{
			base.OnItemSelected(view);
			if(SelectedBlindsItemChanged != null)
				SelectedBlindsItemChanged();
		}

		/// <summary>
		/// Write-only; setting the same value again does not trigger a resync.
		/// </summary>
		public float DefaultLevelLength
		{
			set
			{
				if(_defaultLevelLength != value)
				{
					_defaultLevelLength = value;
					SyncBlindsList();
				}
			}
		}

		public bool UseScheduleLevelLengths { get { return this.GetBool(false, "UseScheduleLevelLengths"); } set { this.Set(value, "UseScheduleLevelLengths"); } }

		public void SyncBlindsList()
		{
			if(_schedule == null)
			{
				this.Clear();
				return;
			}

			this.SuspendLayout();

			// Index into ChildViews; existing item views are reused in order and only the surplus
			// beyond i is removed afterwards, so a resync avoids rebuilding the list.
			int i = 0;
			// This is what to use if the blind level has no specified LevelLength.
			Single levelLengthToUse = _defaultLevelLength;

			foreach(var blind in _schedule.BlindList)
			{
				if(blind.HasLevelLength && this.UseScheduleLevelLengths == true)
				{
					levelLengthToUse = blind.LevelLength;
				}

				// ★★ Add an item for this level.

				XBlindsListItemView item;

				if(i < this.ChildViewCount)
				{
					item = this.ChildViews[i] as XBlindsListItemView;
					// A non-matching child is skipped without advancing i, so the next level
					// reuses the same slot.
					if(!XLog.AssertNotNull(item, "XBlindsListItemView")) continue;

					item.ItemType = BlindsItemType.Level;
					item.Blind = blind;
					item.Name = item.InternalName();
				}
				else
				{
					item = new XBlindsListItemView(blind, BlindsItemType.Level);
					this.AddItem(item);
				}

				item.LevelLength = levelLengthToUse;

				++i;

				// ★★ Now add item for the break.

				if(blind.HasBreak)
				{
					if(i < this.ChildViewCount)
					{
						item = this.ChildViews[i] as XBlindsListItemView;
						if(!XLog.AssertNotNull(item, "XBlindsListItemView")) continue;

						item.ItemType = BlindsItemType.Break;
						item.Blind = blind;
						item.Name = item.InternalName();
					}
					else
					{
						item = new XBlindsListItemView(blind, BlindsItemType.Break);
						this.AddItem(item);
					}

					if(blind.BreakLengthIsIndefinite)
					{
						// -1 marks an indefinite break for the item view.
						item.LevelLength = -1;
					}
					else if(blind.BreakLengthIsCustom)
					{
						item.LevelLength = blind.BreakLength;
					}
					else
					{
						// A break without a custom length lasts as long as the level before it.
						item.LevelLength = levelLengthToUse;
					}

					++i;
				}
			}

			// Drop leftover views from a longer previous schedule, or from a level that no longer
			// has a break.
			while(i < this.ChildViewCount)
			{
				this.ChildViews.RemoveAt(i);
			}

			this.ResumeLayout();
		}

		public void SelectFirstBlindLevel()
		{
			SelectBlindLevel(1);
		}

		/// <summary>
		/// Levels are numbered from 1; values below 1 are clamped. With selectBreak, the level's
		/// break item is selected if it has one; otherwise the level item is.
		/// </summary>
		public void SelectBlindLevel(int level, bool selectBreak = false)
		{
			if(level < 1) level = 1;

			bool foundLevel = false;
			int hiLevel = 1;
			XView lastBlindListItem = null;

			// Find the level.
			foreach(var view in ChildViews)
			{
				var item = view as XBlindsListItemView;
				if(item == null) continue;
				if(item.Blind == null) continue;

				lastBlindListItem = view;
				int itemLevel = item.Blind.Level;

				// Track high level number to use as a max, in case requested level is too high.

				if(itemLevel > hiLevel) hiLevel = itemLevel;

				// Take action if at our level number.

				if(itemLevel == level)
				{
					if(selectBreak && item.Blind.HasBreak)
					{
						// They want to select the break, and this item has a break.

						// Is this the break item?

						if(item.ItemType == BlindsItemType.Break)
						{
							// Yes, this is the break item, select it.

							this.SelectedItem = view;
							foundLevel = true;
							break;
						}

						// This is not the break item.  Keep looking for our level.
					}
					else
					{
						// They want to select this level.

						this.SelectedItem = view;
						foundLevel = true;
						break;
					}
				}
			}

			// A level number between existing ones with no match leaves the selection unchanged;
			// only a number above the highest level selects the last item.
			if(foundLevel == false)
			{
				// If they want to scroll to focus on an item past the last one, select the last one.

				if(level > hiLevel)
				{
					this.SelectedItem = lastBlindListItem;
				}
			}
		}

		/// <summary>
		/// Items at or after fromLevelNum get the theme back color, earlier items and items without
		/// a blind get white.
		/// </summary>
		public void SetGrayLevels(int fromLevelNum)
		{
			foreach(var scheduleItem in this.ChildViews)
			{
				var blind = scheduleItem["Blind"] as XBlind;
				if(blind != null && blind.Level >= fromLevelNum)
				{
					scheduleItem.BackColor = Theme.ControlsBackColor;
				}
				else
				{
					scheduleItem.BackColor = Color.White;
				}
			}
		}

		/// <summary>
		/// Restores the item's own background after it loses the selection highlight.
		/// </summary>
		protected override void OnItemDeselected(XView view)
		{
			base.OnItemDeselected(view);

			var blindItem = view as XBlindsListItemView;
			if(blindItem != null)
			{
				blindItem.UpdateItemBackColor();
			}
		}
	}
}

/*
 * Shows a blind schedule as a selectable list with one row per level and an extra row after each
 * level that has a break. Assigning Schedule rebuilds the rows through SyncBlindsList, which
 * reuses existing child rows by position, appends rows when the schedule is longer and drops the
 * surplus when it is shorter. SelectBlindLevel and SetGrayLevels match rows to levels through the
 * blind each row holds.
 */
using BrameVan.BlindsAreUp.Models;
using XLib;
using XLib.Drawing;
using XLib.Views;
using XLib.Views.Controls;



namespace BrameVan.BlindsAreUp.Views.ControlViews.Parts
{
	public partial class XBlindListView : XListView
	{
		public XBlindListView(string name)
			: base(name)
		{
			BackColor = Theme.ControlsBackColorDark;
		}

		//
		//	Properties
		//
		public XBlindSchedule Schedule
		{
			get
			{
				return _schedule;
			}
			set
			{
				// Only a different schedule object triggers a rebuild; edits made to the same
				// schedule need a direct SyncBlindsList call.
				if(_schedule != value)
				{
					_schedule = value;
					SyncBlindsList();
				}
			}
		}

		public XBlind SelectedBlind
		{
			get
			{
				XView view = SelectedItem;
				if (view == null) { return null; }

				return view["Blind"] as XBlind;
			}
		}

		public BlindsItemType SelectedBlindsItemType
		{
			get
			{
				XBlindsListItemView blindsItemView = SelectedItem as XBlindsListItemView;
				if (blindsItemView != null)
				{
					return blindsItemView.ItemType;
				}

				return BlindsItemType.None;
			}
		}


		//
		//	Events
		//
		public event XVoidMethod SelectedBlindsItemChanged;

		//
		//	Overrides
		//
		protected override void OnItemSelected(XView view)
		{
			base.OnItemSelected(view);

			SelectedBlindsItemChanged?.Invoke();
		}


		//
		//	Methods
		//
		public void SyncBlindsList()
		{
			if (_schedule == null)
			{
				Clear();
				return;
			}

			SuspendLayout();

			// Carries the latest level length forward: lengths 20, none, 15 show as 20, 20, 15,
			// and the starting -1 makes rows hide the length until one is known.
			float lastLevelLength = -1.0f;
			int itemIndex = 0;

			foreach (XBlind blind in _schedule.GetBlindList())
			{
				//--
				if (blind.HasLevelLength) { lastLevelLength = blind.LevelLength; }

				//------
				XBlindsListItemView item;

				//--
				if (itemIndex < ChildViewCount)
				{
					item = ChildViews[itemIndex] as XBlindsListItemView;
					if (!XLog.AssertNotNull(item, "XBlindsListItemView")) { continue; }

					// Type is set before Blind because the Blind setter redraws using the current
					// type, and Name comes last because InternalName reads both.
					item.ItemType = BlindsItemType.Level;

					item.Blind = blind;
					item.Name = item.InternalName();
				}
				//--
				else
				{
					//--
					item = new XBlindsListItemView(blind, BlindsItemType.Level);

					AddItem(item);
				}

				item.ShowLevelLengthAs = lastLevelLength;
				itemIndex++;

				//--------
				//--
				if (blind.HasBreak)
				{
					//--
					if (itemIndex < ChildViewCount)
					{
						item = ChildViews[itemIndex] as XBlindsListItemView;
						if (!XLog.AssertNotNull(item, "XBlindsListItemView")) { continue; }

						item.ItemType = BlindsItemType.Break;

						item.Blind = blind;
						item.Name = item.InternalName();
					}
					//--
					else
					{
						//--
						item = new XBlindsListItemView(blind, BlindsItemType.Break);

						AddItem(item);
					}


					//--
					if (blind.BreakLengthIsIndefinite)
					{
						item.ShowLevelLengthAs = -1;
					}
					else if (blind.BreakLengthIsCustom)
					{
						item.ShowLevelLengthAs = blind.BreakLength;
					}
					else
					{
						item.ShowLevelLengthAs = lastLevelLength;
					}


					itemIndex++;
				}
			}

			//
			//	Remove extra blinds
			//
			while (itemIndex < ChildViewCount)
			{
				// Removing at the same index works because each removal shifts the next surplus
				// row into that slot.
				ChildViews.RemoveAt(itemIndex);
			}

			ResumeLayout();
		}


		public void SelectBlindLevel(int level, bool selectBreak = false)
		{
			if (level < 1) { level = 1; }

			bool gotLevel = false;
			int maxLevel = 1;

			XView maxLevelView = null;

			//--------
			foreach (XView view in ChildViews)
			{
				XBlindsListItemView blindView = view as XBlindsListItemView;
				if (blindView == null || blindView.Blind == null) { continue; }

				maxLevelView = view;

				int blindLevel = blindView.Blind.Level;
				if (blindLevel > maxLevel) { maxLevel = blindLevel; }

				if (blindLevel == level)
				{
					// With selectBreak, the level row of a blind that has a break is skipped so
					// the break row after it, with the same level, is chosen; blinds without a
					// break still select their level row.
					if (selectBreak && blindView.Blind.HasBreak == true && blindView.ItemType != BlindsItemType.Break)
					{
						continue;
					}

					SelectedItem = view;
					gotLevel = true;
					break;
				}

			}

			//----
			//	if we didn't find the level, just select the last item, which should be last level
			//
			if (!gotLevel && level > maxLevel)
			{
				SelectedItem = maxLevelView;
			}

		}

		public void SetGrayLevels(int fromLevelNum)
		{
			foreach (XView blindView in ChildViews)
			{
				XBlind blind = blindView["Blind"] as XBlind;
				if (blind != null && blind.Level >= fromLevelNum)
				{
					blindView.BackColor = Theme.ControlsBackColor;
				}
				else
				{
					blindView.BackColor = System.Drawing.Color.White;
				}
			}
		}

	}
}

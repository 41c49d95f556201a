/*
 * Shows a blind schedule's chip list as rows, each holding a checkbox cell and a chip image, and
 * keeps those rows in step with the list. Setting BlindSchedule detaches handlers from the
 * previous chip list, clears the rows, attaches to the new list and syncs. Collection changes
 * reorder, insert or trim rows, while per-chip changes only refresh a row's checkbox. Each row
 * stores its chip under the "Chip" property, which every lookup and the selection depend on.
 * Clicks on a checkbox or its wrapper cell write back to the chip's ShowChip.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Specialized;

using XLib;
using XLib.Drawing;
using XLib.Drawing.XGraphics;
using XLib.Views;

using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using static BrameVan.BlindsAreUp.Theme;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public partial class XChipListView : XListView
	{
		//Constructor
		public XChipListView(string name = "ChipListView") : base(name)
		{
			// Shared thickness that NewListItem gives each row, so rows only draw a bottom border
			// as a separator.
			_bordersBottomOnly = new XThickness(0, 0, 0, 1);
			BackColor = BrameVan.BlindsAreUp.Theme.ControlsBackColor;
		}

		//Properties
		public XBlindSchedule BlindSchedule
		{
			set
			{
				// Handlers come off the old list first so it stops driving this view once
				// replaced.
				if (_chipList != null)
				{
					//Remove event handlers on chiplist
					_chipList.CollectionChanged -= _chipList_CollectionChanged;
					_chipList.ChipChanged -= _chipList_ChipChanged;

					//Clear the ui
					Clear();
				}

				_schedule = value;
				// A null schedule leaves _chipList null, so the view stays empty and no handlers
				// are attached.
				_chipList = _schedule?.ChipList;

				if (_chipList != null)
				{
					//Add event handlers on chiplist
					_chipList.CollectionChanged += _chipList_CollectionChanged;
					_chipList.ChipChanged += _chipList_ChipChanged;

					SyncWithChipList();
				}
			}
		}
		

		public XChip SelectedChip            
		{
			get
			{
				if (SelectedItem == null)
				{
					return null;
				}

				// The chip comes from the "Chip" property that NewListItem sets on every row.
				var obj = SelectedItem.GetProperty("Chip");
				if (!XLog.Assert(obj != null && obj is XChip, "Item has no XChip"))
				{
					return null;
				}
				return obj as XChip;
			}
			set
			{
				// A chip with no matching row makes FindItem return null, so SelectedItem is set
				// to null.
				var item = FindItem(value);
				SelectedItem = item;
			}
		}

		//Methods
		private void SyncWithChipList()
		{
			// Calls off the UI thread are reposted there and rerun from the start.
			if (!XObject.OnUIThread)
			{
				XObject.PostToUIThread(SyncWithChipList);
				return;
			}

			SuspendLayout();
			if (_chipList == null)
			{
				Clear();
			}
			else
			{
				// Walks the chip list in order so the first Count rows end up matching it; for
				// rows [A,B,C] and list [B,A], i=0 finds A, moves B from index 1 to get [B,A,C],
				// i=1 matches, and the trim below removes C.
				for (int i = 0; i < _chipList.Count; i++)
				{
					var chip = _chipList[i];

					if (i >= ChildViews.Count)
					{
						Add(NewListItem(chip));
					}
					else
					{
						var itemChip = ItemChip(ChildViewAt(i));
						// A row whose chip cannot be read is left where it is.
						if (itemChip != null && itemChip != chip)
						{
							var itemIndex = ItemIndex(chip);
							if (itemIndex != -1)
							{
								ChildViews.Move(itemIndex, i);
							}
							else
							{
								ChildViews.Insert(i, NewListItem(chip));
							}
						}
					}
				}

				// Rows past the end of the list belong to chips that were removed, so they are
				// dropped from the end.
				while (ChildViews.Count > _chipList.Count)
				{
					ChildViews.RemoveAt(ChildViews.Count - 1);
				}
			}

			ResumeLayout();
		}

		private void _chipList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			SyncWithChipList();
		}

		private void _chipList_ChipChanged(object sender, XChipEventArgs e)
		{
			UpdateListItem(e.Chip);
		}

		/// <summary>
		/// Returns the first row whose stored chip equals the given one under ==, or null.
		/// </summary>
		private XTableLayoutView FindItem(XChip chip)
		{
			foreach (var view in ChildViews)
			{
				var itemChip = ItemChip(view);
				if (chip == itemChip)
				{
					return view as XTableLayoutView;
				}
			}
			return null;
		}

		/// <summary>
		/// Same match as FindItem, but gives the position for ChildViews.Move, or -1 when no row
		/// holds the chip.
		/// </summary>
		private int ItemIndex(XChip chip)
		{
			for (int i = 0; i < ChildViews.Count; i++)
			{
				var view = ChildViews[i];
				var itemChip = ItemChip(view);
				if (chip == itemChip)
				{
					return i;
				}
			}
			return -1;
		}

		private XChip ItemChip(XView item)
		{
			if (!XLog.AssertNotNull(item, nameof(item)))
			{
				return null; // systemError
			}
			var obj = item.GetProperty("Chip");
			if (!XLog.Assert(obj != null && obj is XChip, "Item has no XChip"))
			{
				return null;
			}
			return obj as XChip;
		}

		/// <summary>
		/// Row layout is row → wrapper table at cell (0,0) → checkbox at (0,0), with the chip image
		/// in cell (0,1); ItemCheckbox and OnUIEvent navigate this exact nesting.
		/// </summary>
		private XTableLayoutView NewListItem(XChip chip)
		{
			var chk = new XCheckboxView("");
			chk.PaddingAll = 0;
			chk.MarginsAll = 0;

			var chkCell = new XTableLayoutView();
			chkCell.Name = "ChkWrapper";
			chkCell.SetCellView(0, 0, chk);
			chkCell.SetCellAlignment(0, 0, XContentAlignment.MiddleCenter);
			chkCell.Borders = new XThickness(0, 0, 1, 0);
			chkCell.BorderColor = Theme.LightBorderColor;

			var chipImage = new XChipImage(_schedule, chip);
			chipImage.FillParent = true;
			chipImage.MarginsAll = 6;

			var item = new XTableLayoutView();
			item.WidthFillParent = true;
			// Key read by ItemChip, SelectedChip and UpdateListItem.
			item["Chip"] = chip;
			item.SetCellView(0, 0, chkCell);
			item.SetCellView(0, 1, chipImage);
			item.SetColumnWidth(0, 3);
			item.SetColumnWidth(1, 6);
			item.MarginsAll = 0;

			item.Borders = _bordersBottomOnly;
			item.BorderColor = Theme.MainBorderColor;

			// Sets the checkbox to the chip's current ShowChip before the row is added.
			UpdateListItem(item, chip);

			return item;
		}

		private void UpdateListItem(XChip chip)
		{
			if (!XLog.AssertNotNull(chip, nameof(chip)))
			{
				return; // systemError
			}

			UpdateListItem(FindItem(chip), chip);
		}

		private void UpdateListItem(XTableLayoutView listItem, XChip chip)
		{
			if (listItem == null)
			{
				return;
			}
			if (chip == null)
			{
				// A null chip falls back to the one stored on the row.
				chip = listItem["Chip"] as XChip;
			}
			if (!XLog.AssertNotNull(chip, nameof(chip)))
			{
				return; // systemError
			}

			var chk = ItemCheckbox(listItem);
			if (chk == null)
			{
				return;
			}

			chk.Checked = chip.ShowChip;
			// The wrapper cell takes the checkbox color so the whole cell reads white when the
			// chip is shown and ControlsBackColorDark when hidden.
			chk.BackColor = chip.ShowChip ? Color.White : ControlsBackColorDark;
			chk.Parent.BackColor = chk.BackColor;
		}

		private XCheckboxView ItemCheckbox(XTableLayoutView listItem)
		{
			if (listItem == null)
			{
				return null;
			}

			// Follows the nesting built in NewListItem; any other shape asserts and yields null.
			var view = listItem.GetCellView(0, 0);
			if (!XLog.Assert(view is XTableLayoutView))
			{
				return null;
			}

			view = (view as XTableLayoutView).GetCellView(0, 0);
			if (!XLog.Assert(view is XCheckboxView))
			{
				return null;
			}

			return view as XCheckboxView;
		}

		protected override void OnUIEvent(XViewUIEventArgs e)
		{
			if (e.EventType == XViewUIEventType.Click)
			{
				//  Catch clicks on the checkbox
				if (e.OriginatingView is XCheckboxView && e.OriginatingView.Parent is XTableLayoutView && e.OriginatingView.Parent.Parent is XTableLayoutView)
				{
					// The click came from the checkbox itself, so the row is two parents up and
					// ShowChip copies the checkbox's current Checked value.
					var itemChip = ItemChip(e.OriginatingView.Parent.Parent);
					var chk = ItemCheckbox(e.OriginatingView.Parent.Parent as XTableLayoutView);
					if (itemChip != null && chk != null)
					{
						itemChip.ShowChip = chk.Checked;
					}
				}
				//  Catch clicks on the cell wrapper
				else if (e.OriginatingView is XTableLayoutView && e.OriginatingView.Name == "ChkWrapper")
				{
					// A click on the wrapper around the checkbox flips ShowChip directly, so the
					// whole cell acts as the toggle.
					var itemChip = ItemChip(e.OriginatingView.Parent);
					var chk = ItemCheckbox(e.OriginatingView.Parent as XTableLayoutView);
					if (itemChip != null && chk != null)
					{
						itemChip.ShowChip = !itemChip.ShowChip;
					}
				}
			}

			// The base class still receives every event, including the clicks handled above.
			base.OnUIEvent(e);
		}
	}
}

/*
 * Shows the blind schedule's chip list as rows, each made of a checkbox cell beside a chip image.
 * The rows are kept in step with the list and with each chip's ShowChip flag. Setting
 * BlindSchedule moves the collection and chip-change handlers from the old list to the new one,
 * then rebuilds the rows through SyncWithChipList. Each row stores its chip under the "Chip"
 * property, and lookups such as SelectedChip, FindItem and ItemIndex find rows by reading that
 * property back. Clicks on a checkbox or on its wrapper cell write ShowChip on the chip, and
 * chip-change events refresh the checkbox state and colours.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Collections.Specialized;
using XLib;
using XLib.Views;
using XLib.Drawing;
using BrameVan.BlindsAreUp.Models.Chips;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.ViewModels;

namespace BrameVan.BlindsAreUp.Views.Chips
{
   public partial class XChipListView : XListView
   {
      private XBlindSchedule _schedule;
      private XChipList _chipList;
      /// <summary>
      /// Shared by every row: a one-pixel border along the bottom only.
      /// </summary>
      private XThickness _bordersBottomOnly = new XThickness(0, 0, 0, 1);

      public XChipListView(string name = "ChipListView")
         : base(name)
      {
         BackColor = Theme.ControlsBackColor;
         SpaceBetweenItems = 0;
      }

      public XBlindSchedule BlindSchedule
      {
         get => _schedule;
         set
         {
            // Detaches from the old list and drops its rows before switching, so the old list's
            // events no longer reach this view.
            if (_chipList != null)
            {
               _chipList.CollectionChanged -= _chipList_CollectionChanged;
               _chipList.ChipChanged -= _chipList_ChipChanged;

               Clear();
            }

            _schedule = value;
            _chipList = _schedule?.ChipList;

            if (_chipList != null)
            {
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
               return null;

            // Reads back the chip stored by NewListItem. A row without one logs an assertion and
            // yields null.
            object o = SelectedItem.GetProperty("Chip");

            if (!XLog.Assert(o != null && o is XChip, "Item has no XChip", "SelectedChip"))
               return null;

            return o as XChip;
         }
         set
         {
            // A chip with no row, or a null chip, finds nothing, so SelectedItem is set to null.
            XView item = FindItem(value);
            SelectedItem = item;
         }
      }

      private void SyncWithChipList()
      {
         // Collection events may arrive on another thread. In that case the method reposts itself
         // and returns, so the sync only runs on the UI thread.
         if (!XObject.OnUIThread)
         {
            XObject.PostToUIThread(SyncWithChipList);
            return;
         }

         // Layout is suspended so that the many adds, moves and removals lead to a single layout
         // at ResumeLayout.
         SuspendLayout(null);

         if (_chipList == null)
         {
            Clear();
         }
         else
         {
            // One pass makes row i show chip i. Missing trailing rows are appended. A mismatched
            // row is fixed by moving up the existing row for that chip, or by inserting a new row.
            // For example, with list [A,B,C] and rows [A,C], at i=1 no row holds B, so one is
            // inserted, giving [A,B,C].
            for (int i = 0; i < _chipList.Count; i++)
            {
               XChip chip = _chipList[i];

               if (i >= ChildViews.Count)
               {
                  Add(NewListItem(chip));
               }
               else
               {
                  XChip itemChip = ItemChip(ChildViewAt(i));

                  // A row whose stored chip reads as null is left in place.
                  if (itemChip != null && itemChip != chip)
                  {
                     int chipIndex = ItemIndex(chip);

                     if (chipIndex != -1)
                     {
                        ChildViews.Move(chipIndex, i);
                     }
                     else
                     {
                        InsertItem(i, NewListItem(chip));
                     }
                  }
               }
            }

            // Any rows beyond the list length are left over from removed chips and are trimmed
            // from the end.
            while (ChildViews.Count > _chipList.Count)
            {
               ChildViews.RemoveAt(ChildViews.Count - 1);
            }
         }

         ResumeLayout(null);
      }

      private void _chipList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         SyncWithChipList();
      }

      private void _chipList_ChipChanged(object sender, XChipEventArgs e)
      {
         // A change to one chip refreshes only that chip's row, not the whole list.
         UpdateListItem(e.Chip);
      }

      /// <summary>
      /// A linear search comparing each row's stored chip with ==. It returns null when nothing
      /// matches.
      /// </summary>
      private XTableLayoutView FindItem(XChip chip)
      {
         foreach (var item in ChildViews)
         {
            var ichip = ItemChip(item);

            if (chip == ichip)
               return item as XTableLayoutView;
         }

         return null;
      }

      private int ItemIndex(XChip chip)
      {
         for (int i = 0; i < ChildViews.Count; i++)
         {
            var item = ChildViews[i];
            var ichip = ItemChip(item);

            if (chip == ichip)
               return i;
         }

         return -1;
      }

      private XChip ItemChip(XView item)
      {
         if (!XLog.AssertNotNull(item, "item", "ItemChip"))
            return null;

         object o = item.GetProperty("Chip");

         if (!XLog.Assert(o != null && o is XChip, "Item has no XChip", "ItemChip"))
            return null;

         return o as XChip;
      }

      private XTableLayoutView NewListItem(XChip chip)
      {
         // The checkbox has no caption and sits centred in a wrapper cell named "ChkWrapper".
         // OnUIEvent uses that name to recognise clicks on the cell around the checkbox.
         XCheckboxView cb = new XCheckboxView("");
         cb.PaddingAll = 0;
         cb.MarginsAll = 0;

         XTableLayoutView chkWrapper = new XTableLayoutView();
         chkWrapper.Name = "ChkWrapper";
         chkWrapper.SetCellView(0, 0, cb);
         chkWrapper.SetCellAlignment(0, 0, XContentAlignment.MiddleCenter);
         chkWrapper.Borders = new XThickness(0, 0, 1, 0);
         chkWrapper.BorderColor = Theme.LightBorderColor;

         XChipImage chip2image = new XChipImage(_schedule, chip);
         chip2image.FillParent = true;
         chip2image.MarginsAll = 6;

         XTableLayoutView listItem = new XTableLayoutView();
         listItem.WidthFillParent = true;
         // Every lookup in this class depends on this key.
         listItem["Chip"] = chip;
         listItem.SetCellView(0, 0, chkWrapper);
         listItem.SetCellView(0, 1, chip2image);
         listItem.SetColumnWidth(0, 3);
         listItem.SetColumnWidth(1, 6);
         listItem.MarginsAll = 0;
         listItem.Borders = _bordersBottomOnly;
         listItem.BorderColor = Theme.MainBorderColor;

         // Sets the checkbox state and colours before the row is added.
         UpdateListItem(listItem, chip);

         return listItem;
      }

      private void UpdateListItem(XChip chip)
      {
         if (!XLog.AssertNotNull(chip, "chip", "UpdateListItem"))
            return;

         UpdateListItem(FindItem(chip), chip);
      }

      private void UpdateListItem(XTableLayoutView list, XChip chip)
      {
         if (list == null)
            return;

         // When no chip is passed, falls back to the chip stored on the row.
         if (chip == null)
            chip = list["Chip"] as XChip;

         if (!XLog.AssertNotNull(chip, "chip", "UpdateListItem"))
            return;

         XCheckboxView cb = ItemCheckbox(list);

         if (cb == null)
            return;

         cb.Checked = chip.ShowChip;
         // A hidden chip gets the darker colour on both the checkbox and its wrapper, so the whole
         // cell shows the state.
         cb.BackColor = chip.ShowChip ? Color.White : Theme.ControlsBackColorDark;
         cb.Parent.BackColor = cb.BackColor;
      }

      private XCheckboxView ItemCheckbox(XTableLayoutView list)
      {
         if (list == null)
            return null;

         // Walks from the row's cell (0,0) to the wrapper, then to the wrapper's cell (0,0), which
         // holds the checkbox, matching the layout built in NewListItem. Any other shape asserts
         // and returns null.
         var chkWrapper = list.GetCellView(0, 0);

         if (!XLog.Assert(chkWrapper is XTableLayoutView, "ItemCheckbox", "ItemCheckbox"))
            return null;

         var cb = (chkWrapper as XTableLayoutView).GetCellView(0, 0);

         if (!XLog.Assert(cb is XCheckboxView, "ItemCheckbox", "ItemCheckbox"))
            return null;

         return cb as XCheckboxView;
      }

      protected override void OnUIEvent(XViewUIEventArgs e)
      {
         if (e.EventType == XViewUIEventType.Click)
         {
            // For a checkbox click, the parent is the wrapper and the grandparent is the row. The
            // checkbox's Checked value is copied to the chip.
            if ((e.OriginatingView is XCheckboxView) && (e.OriginatingView.Parent is XTableLayoutView) && (e.OriginatingView.Parent.Parent is XTableLayoutView))
            {
               var chip = ItemChip(e.OriginatingView.Parent.Parent);
               var cb = ItemCheckbox(e.OriginatingView.Parent.Parent as XTableLayoutView);

               if (chip != null && cb != null)
               {
                  chip.ShowChip = cb.Checked;
               }
            }
            else if ((e.OriginatingView is XTableLayoutView) && e.OriginatingView.Name == "ChkWrapper")
            {
               // A click on the wrapper cell outside the checkbox flips ShowChip directly. The
               // checkbox is not touched here; only UpdateListItem changes it.
               var chip = ItemChip(e.OriginatingView.Parent);
               var cb = ItemCheckbox(e.OriginatingView.Parent as XTableLayoutView);

               if (chip != null && cb != null)
               {
                  chip.ShowChip = !chip.ShowChip;
               }
            }
         }

         // Base handling still runs for every event, including the clicks handled above.
         base.OnUIEvent(e);
      }
   }
}

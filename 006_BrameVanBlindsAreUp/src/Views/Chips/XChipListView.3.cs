/*
 * Lists the chips of a blind schedule, one row per chip, each row holding a checkbox cell and a
 * chip image. Each row carries its chip in its "Chip" property, and selection, lookup and syncing
 * all read that property. Collection changes reorder, add or trim rows on the UI thread to match
 * the chip list. Changes to a single chip refresh only that row's checkbox state. A click on a
 * checkbox, or on the cell around it, sets the chip's ShowChip.
 */
using System;
using System.Collections.Generic;
using BrameVan.BlindsAreUp.Models;
using BrameVan.BlindsAreUp.Models.Chips;
using System.Collections.Specialized;
using XLib;
using XLib.Views;
using XLib.Drawing;
using System.Drawing;

namespace BrameVan.BlindsAreUp.Views.Chips
{
    public partial class XChipListView : XListView
    {
        #region Construction/Destruction

        public XChipListView(string name = "ChipListView") : base(name)
        {
            // Created once and shared by every row as its border thickness, so each row draws only
            // a bottom line.
            _bordersBottomOnly = new XThickness(0, 0, 0, 1);
            BackColor = Theme.ControlsBackColor;
        }

        #endregion

        #region Public Interface

        public XBlindSchedule BlindSchedule
        {
            // Write-only. The old list's events are removed and its rows cleared before switching,
            // so no stale rows remain. A null schedule leaves the view empty and unsubscribed.
            set
            {
                // Cleanup old view
                if (_chipList != null)
                {
                    _chipList.CollectionChanged -= _chipList_CollectionChanged;
                    _chipList.ChipChanged -= _chipList_ChipChanged;
                    Clear();
                }

                // Configure new view 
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

        /// <summary>
        /// Reads the chip from the selected row. A row without an XChip in "Chip" logs an assertion
        /// and yields null.
        /// </summary>
        public XChip SelectedChip
        {
            get 
            {
                if (SelectedItem == null)
                {
                    return null;
                }

                XView selectedItem = SelectedItem;
                object chipObj = selectedItem.GetProperty("Chip");
                if (!XLog.Assert((chipObj != null) && (chipObj is XChip), "Item has no XChip"))
                {
                    return null;
                }

                return chipObj as XChip;
            }
            
            set
            {
                // A chip with no row gives a null item, and that null is assigned as the
                // selection.
                XView item = FindItem(value);
                SelectedItem = item;
            }
        }

        #endregion

        #region Internal - Chip List Syncing

        /// <summary>
        /// Walks the chip list by index. Past the last row it appends a new row. Where a row holds
        /// a different chip, it moves that chip's existing row to this index or inserts a new one.
        /// Leftover rows are then trimmed. For example, rows [A,B,C] with list [B,C]: B moves to 0
        /// giving [B,A,C], C moves to 1 giving [B,C,A], and the trim leaves [B,C].
        /// </summary>
        private void SyncWithChipList()
        {
            // Make sure we're on the UI thread
            if (!OnUIThread)
            {
                // Posts itself to the UI thread and returns, so the sync happens later and not
                // during this call.
                PostToUIThread(SyncWithChipList);
                return;
            }

            // Batches all row changes into one layout. Both exit paths call ResumeLayout.
            SuspendLayout();

            if (_chipList == null)
            {
                Clear();
                ResumeLayout();
                return;
            }

            for (int chipIndex = 0; chipIndex < _chipList.Count; ++chipIndex)
            {
                XChip chip = _chipList[chipIndex];
                if (chipIndex >= ChildViews.Count)
                {
                    Add(NewListItem(chip));
                    continue;
                }

                XChip itemChip = ItemChip(ChildViewAt(chipIndex));
                // A row with no chip, or with the matching chip, is left in place.
                if (itemChip != null && itemChip != chip)
                {
                    int itemIndex = ItemIndex(chip);
                    if (itemIndex != -1)
                    {
                        // Move this chip to this index
                        ChildViews.Move(itemIndex, chipIndex);
                    } 
                    else
                    {
                        // Insert a new chip to this index
                        ChildViews.Insert(chipIndex, NewListItem(chip));
                    }
                }
            }

            while (ChildViews.Count > _chipList.Count)
            {
                // Removes surplus rows from the end until the row count equals the chip count.
                ChildViews.RemoveAt(ChildViews.Count - 1);
            }

            ResumeLayout();
        }

        private void _chipList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncWithChipList();
        }

        private void _chipList_ChipChanged(object sender, XChipEventArgs e)
        {
            // Only the checkbox state is refreshed here. The row's chip image redraws itself
            // through its own subscription to the chip.
            UpdateListItem(e.Chip);
        }

        #endregion

        #region Internal - Chip List View Item

        /// <summary>
        /// A linear scan comparing by reference. It returns null when no row matches, or when the
        /// matching row is not an XTableLayoutView.
        /// </summary>
        private XTableLayoutView FindItem(XChip chip)
        {
            foreach (XView view in ChildViews)
            {
                XChip thisItemChip = ItemChip(view);
                if (chip == thisItemChip)
                {
                    return view as XTableLayoutView;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns -1 when the chip has no row, and SyncWithChipList uses that to choose between
        /// insert and move.
        /// </summary>
        private int ItemIndex(XChip chip)
        {
            for (int i = 0; i < ChildViews.Count; i++)
            {
                XView itemView = ChildViews[i];
                XChip itemChip = ItemChip(itemView);
                if (chip == itemChip)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// A null row, or a row without an XChip in "Chip", logs an assertion and returns null.
        /// </summary>
        private XChip ItemChip(XView item)
        {
            if (!XLog.AssertNotNull(item, "item"))
            {
                return null;
            }

            object chipObj = item.GetProperty("Chip");
            if (!XLog.Assert((chipObj != null) && (chipObj is XChip), "Item has no XChip"))
            {
                return null;
            }

            return chipObj as XChip;
        }

        private XTableLayoutView NewListItem(XChip chip)
        {
            /* ChipListItem Layout
             *  |------------|         
             *  | Checkbox  | Chip Image |
             *  |------------|          
             *  ShowChip                  ChipImage
             */        

            // View displaying the chip's showchip check box
            XCheckboxView chkShowChip = new XCheckboxView();
            chkShowChip.PaddingAll = 0;
            chkShowChip.MarginsAll = 0;

            XTableLayoutView tlChkWrapper = new XTableLayoutView();
            // OnUIEvent recognises clicks on this cell by this exact name.
            tlChkWrapper.Name = "ChkWrapper";
            tlChkWrapper.SetCellView(0, 0, chkShowChip);
            tlChkWrapper.SetCellAlignment(0, 0, XContentAlignment.MiddleCenter);
            tlChkWrapper.Borders = new XThickness(0, 0, 1, 0);
            tlChkWrapper.BorderColor = Theme.LightBorderColor;

            // View displaying the chip
            XChipImage chipImage = new XChipImage(_schedule, chip);
            chipImage.FillParent = true;
            chipImage.MarginsAll = 6;

            XTableLayoutView tlListItem = new XTableLayoutView();
            tlListItem.WidthFillParent = true;
            // Every later lookup of a row's chip reads this value.
            tlListItem["Chip"] = chip;
            tlListItem.SetCellView(0, 0, tlChkWrapper);
            tlListItem.SetCellView(0, 1, chipImage);
            tlListItem.SetColumnWidth(0, 3);
            tlListItem.SetColumnWidth(1, 6);
            tlListItem.MarginsAll = 0;
            tlListItem.Borders = _bordersBottomOnly;
            tlListItem.BorderColor = Theme.MainBorderColor;

            // Sets the checkbox and background from the chip's current ShowChip.
            UpdateListItem(tlListItem, chip);

            return tlListItem;
        }

        private void UpdateListItem(XChip chip)
        {
            if (!XLog.AssertNotNull(chip, "chip"))
            {
                return;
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
                // A null chip falls back to the chip stored in the row.
                chip = listItem["Chip"] as XChip;
            }

            if (!XLog.AssertNotNull(chip, "chip"))
            {
                return;
            }

            XCheckboxView chkShowChip = ItemCheckbox(listItem);
            if (chkShowChip == null)
            {
                return;
            }

            chkShowChip.Checked = chip.ShowChip;
            chkShowChip.BackColor = chip.ShowChip ? Color.White : Theme.ControlsBackColorDark;
            // The wrapper cell takes the checkbox's background, so the whole cell is white when
            // the chip is shown and dark when it is not.
            chkShowChip.Parent.BackColor = chkShowChip.BackColor;
        }

        /// <summary>
        /// Follows row cell (0,0) to the wrapper, then wrapper cell (0,0) to the checkbox. Any
        /// other structure logs an assertion and returns null.
        /// </summary>
        private XCheckboxView ItemCheckbox(XTableLayoutView listItem)
        {
            if (listItem == null)
            {
                return null;
            }

            XView view = listItem.GetCellView(0, 0);  
            if (!XLog.Assert(view is XTableLayoutView))
            {
                return null;
            }

            XView view1 = ((XTableLayoutView)view).GetCellView(0, 0);
            if (!XLog.Assert(view1 is XCheckboxView))
            {
                return null;
            }

            return view1 as XCheckboxView;
        }

        #endregion

        #region UI Events

        protected override void OnUIEvent(XViewUIEventArgs e)
        {
            if (e.EventType == XViewUIEventType.Click)
            {
                // A click on the checkbox itself: its parent is the wrapper and its grandparent is
                // the row.
                if (e.OriginatingView is XCheckboxView
                    && e.OriginatingView.Parent is XTableLayoutView
                    && e.OriginatingView.Parent.Parent is XTableLayoutView) 
                {
                    XChip chip = ItemChip(e.OriginatingView.Parent.Parent);
                    XCheckboxView itemCheckbox = ItemCheckbox(e.OriginatingView.Parent.Parent as XTableLayoutView);
                    if (chip != null && itemCheckbox != null)
                    {
                        // Copies the checkbox's current Checked value into the chip.
                        chip.ShowChip = itemCheckbox.Checked;
                    }
                }
                else if (e.OriginatingView is XTableLayoutView && e.OriginatingView.Name == "ChkWrapper")
                {
                    XChip chip = ItemChip(e.OriginatingView.Parent);
                    XCheckboxView itemCheckbox = ItemCheckbox(e.OriginatingView.Parent as XTableLayoutView);
                    if (chip != null && itemCheckbox != null)
                    {
                        chip.ShowChip = !chip.ShowChip;
                    }
                }
            }
            // The base handler runs for every event, whether handled above or not.
            base.OnUIEvent(e);
        }

        #endregion

    }
}

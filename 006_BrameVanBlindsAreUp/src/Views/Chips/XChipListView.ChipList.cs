/*
 * Exposes the chip list shown by this list view. Setting it detaches from and clears the previous
 * list, then subscribes to the new list's collection and chip events and syncs the rows to it; a
 * null value leaves the view empty.
 */
using System;
using System.Collections.Specialized;
using BrameVan.BlindsAreUp.Models.Chips;
using XLib;
using XLib.Drawing;
using XLib.Views;

namespace BrameVan.BlindsAreUp.Views.Chips
{
	public partial class XChipListView : XLib.Views.XListView
	{
		public XChipList
		ChipList
		{
			get => _chipList;

			set
			{
				if( _chipList != null )
				{
					_chipList.CollectionChanged -= _chipList_CollectionChanged;
					_chipList.ChipChanged -= _chipList_ChipChanged;
					Clear();
				}

				_chipList = value;

				if( _chipList != null )
				{
					_chipList.CollectionChanged += _chipList_CollectionChanged;
					_chipList.ChipChanged += _chipList_ChipChanged;
					SyncWithChipList();
				}
			}
		}

		#region - XView Overrides - Events ---------------------------------
		#endregion
	}
}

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
		/// <summary>
		/// Lists each chip of ChipList as a row with a show/hide checkbox and a chip image, kept in
		/// step with the chip list and with each chip's ShowChip.
		/// </summary>
		public
		XChipListView( string name = "ChipListView" ) : base( name )
		{
			_bordersBottomOnly = new XThickness( 0, 0, 0, 1 );
			_chipListChangedEventHandler = _chipList_CollectionChanged;
			_chipPropertyChangedEventHandler = _chipList_ChipChanged;

			BackColor = Theme.ControlsBackColor;
		}

		public XChipList
		ChipList
		{
			get => _chipList;

			set
			{
				// Unhook the old list before switching, so changes to it no longer reach this
				// view, and drop its rows.
				if( _chipList != null )
				{
					_chipList.CollectionChanged -= _chipListChangedEventHandler;
					_chipList.ChipChanged -= _chipPropertyChangedEventHandler;
					Clear();
				}

				_chipList = value;

				if( _chipList != null )
				{
					_chipList.CollectionChanged += _chipListChangedEventHandler;
					_chipList.ChipChanged += _chipPropertyChangedEventHandler;
					SyncWithChipList();
				}
			}
		}

		public XChip
		SelectedChip
		{
			get
			{
				if( SelectedItem == null )
					return null;

				// Each row keeps its chip under the "Chip" property, set in NewListItem; the
				// selection is mapped back through it.
				var chipProp = SelectedItem.GetProperty( "Chip" );
				if( !XLog.Assert( chipProp != null && chipProp is XChip,
				   "Item has no XChip" ) )
					return null;

				return chipProp as XChip;
			}

			set
			{
				// FindItem returns null when the chip has no row, which clears the selection.
				var item = FindItem( value );
				SelectedItem = item;
			}
		}

		private void
		SyncWithChipList()
		{
			// Collection changes may arrive on any thread; the child views are only touched on the
			// UI thread.
			if( !OnUIThread )
			{
				PostToUIThread( SyncWithChipList );
				return;
			}

			SuspendLayout( );

			if( ChipList == null )
				Clear( );
			else
			{
				// Walks the chip list in order and makes row N show chip N, reusing rows where
				// possible: a row further down is moved up, a missing chip gets a new row.
				for( int chipIndex = 0; chipIndex < ChipList.Count; chipIndex++ )
				{
					var chip = ChipList[chipIndex];

					if( chipIndex >= ChildViews.Count )
					{
						Add( NewListItem( chip ) );
					}
					else
					{
						var iItemChip = ItemChip( ChildViewAt( chipIndex ) );

						if( iItemChip != null && iItemChip != chip )
						{
							// Now check if the chip is further down the list
							int newChipIndex = ItemIndex( chip );

							if( newChipIndex != -1 )
							{
								ChildViews.Move( newChipIndex, chipIndex );
							}
							else
							{
								ChildViews.Insert( chipIndex, NewListItem( chip ) );
							}
						}
					}
				}

				// Any rows left past the end of the chip list belong to removed chips.
				while( ChildViews.Count > ChipList.Count )
				{
					ChildViews.RemoveAt( ChildViews.Count - 1 );
				}
			}

			ResumeLayout( );
		}

		private void
		_chipList_CollectionChanged( object sender,
									NotifyCollectionChangedEventArgs e )
		{
			SyncWithChipList( );
		}

		private void
		_chipList_ChipChanged( object sender, XChipEventArgs e )
		{
			// Only the changed chip's row is refreshed; the row order is left alone.
			UpdateListItem( e.Chip );
		}

		private XTableLayoutView
		FindItem( XChip chip )
		{
			foreach( var child in ChildViews )
			{
				var iChip = ItemChip( child );
				if( chip == iChip )
					return child as XTableLayoutView;
			}

			return null;
		}

		private int
		ItemIndex( XChip chip )
		{
			for( int index = 0; index < ChildViews.Count; index++ )
			{
				var child = ChildViews[index];
				var iChip = ItemChip( child );
				if( chip == iChip )
					return index;
			}

			return -1;
		}

		private XChip
		ItemChip( XView item )
		{
			if( !XLog.AssertNotNull( item, "item" ) )
				return null;

			var chipProp = item.GetProperty( "Chip" );
			if( !XLog.Assert( chipProp != null && chipProp is XChip,
				   "Item has no XChip" ) )
				return null;

			return chipProp as XChip;
		}

		private XTableLayoutView
		NewListItem( XChip chip )
		{
			XCheckboxView chkView = new XCheckboxView( "" );
			chkView.PaddingAll = 0;
			chkView.MarginsAll = 0;

			XTableLayoutView chkViewWrapper = new XTableLayoutView( );
			chkViewWrapper.Name = "ChkWrapper";
			chkViewWrapper.SetCellView( 0, 0, chkView );
			chkViewWrapper.SetCellAlignment( 0, 0,
				XTableCellAlignment.HorizontalCenter );
			chkViewWrapper.Borders = new XThickness( 0, 0, 1, 0 );
			chkViewWrapper.BorderColor = Theme.LightBorderColor;

			var chipView = new XChipImage( chip );
			chipView.FillParent = true;
			chipView.MarginsAll = 6;

			var contentLayout = new XTableLayoutView( );

			contentLayout.WidthFillParent = true;
			contentLayout["Chip"] = chip;

			contentLayout.DefaultCellAlignment
				= XTableCellAlignment.Center;
			contentLayout.SetCellView( 0, 0, chkViewWrapper );
			contentLayout.SetCellView( 0, 1, chipView );
			// The checkbox column takes 3 parts and the chip image 6, a third and two thirds of
			// the row.
			contentLayout.SetColumnWidth( 0, 3 );
			contentLayout.SetColumnWidth( 1, 6 );
			contentLayout.MarginsAll = 0;
			contentLayout.Borders = _bordersBottomOnly;
			contentLayout.BorderColor = Theme.MainBorderColor;

			UpdateListItem( contentLayout, chip );

			return contentLayout;
		}

		private void
		UpdateListItem( XChip chip )
		{
			if( !XLog.AssertNotNull( chip, "chip" ) )
				return;

			UpdateListItem( FindItem( chip ), chip );
		}

		private void
		UpdateListItem( XTableLayoutView listItem, XChip chip )
		{
			if( listItem == null )
				return;

			// A null chip falls back to the chip stored on the row itself.
			if( chip == null )
				chip = listItem["Chip"] as XChip;

			if( !XLog.AssertNotNull( chip, "chip" ) )
				return;

			XCheckboxView chkView = ItemCheckbox( listItem );
			if( chkView == null )
				return;

			chkView.Checked = chip.ShowChip;
			chkView.BackColor = chip.ShowChip
				? System.Drawing.Color.White : Theme.ControlsBackColorDark;
			// The wrapper cell takes the same colour, so the whole checkbox column shows the shown
			// or hidden state.
			chkView.Parent.BackColor = chkView.BackColor;
		}

		private XCheckboxView
		ItemCheckbox( XTableLayoutView listItem )
		{
			if( listItem == null )
				return null;

			var chkWrapper = listItem.GetCellView( 0, 0 );
			if( !XLog.Assert( chkWrapper is XTableLayoutView ) )
				return null;

			var chk = ( (XTableLayoutView) chkWrapper ).GetCellView( 0, 0 );
			if( !XLog.Assert( chk is XCheckboxView ) )
				return null;

			return chk as XCheckboxView;
		}

		#region - XView Overrides - Events ---------------------------------

		protected override void
		OnUIEvent( XViewUIEventArgs e )
		{
			if( e.EventType == XViewUIEventType.Tapped )
			{
				// A tap on the checkbox itself: it has already toggled, so its Checked state is
				// copied to the chip.
				if( e.OriginatingView is XCheckboxView
					&& e.OriginatingView.Parent is XTableLayoutView
					&& ( e.OriginatingView.Parent.Parent
						is XTableLayoutView ) )
				{
					var chip = ItemChip( e.OriginatingView.Parent.Parent );
					var chk = ItemCheckbox(
						e.OriginatingView.Parent.Parent as XTableLayoutView );

					if( chip != null && chk != null )
					{
						chip.ShowChip = chk.Checked;
					}
				}
				else if( e.OriginatingView is XTableLayoutView
					&& e.OriginatingView.Name == "ChkWrapper" )
				{
					var chip = ItemChip( e.OriginatingView.Parent );
					var chkView = ItemCheckbox( e.OriginatingView.Parent
						as XTableLayoutView );

					if( chip != null && chkView != null )
					{
						chip.ShowChip = !chip.ShowChip;
					}
				}
			}
			base.OnUIEvent( e );
		}
		#endregion
	}
}

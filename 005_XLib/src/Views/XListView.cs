using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using XLib.Drawing;

namespace XLib.Views
{
	/// <summary>
	/// Displays a simple vertical, selectable list of XViews.
	/// </summary>
	public class XListView : XLinearLayoutView
	{
		public XListView() : this(null) { }
		public XListView(string name) : base(name)
		{
			VerticalScrolling = true;
			// Items are not saved one by one; only the selected index is kept.
			SaveChildViewsInstanceState = false;
			EnableItemSelection = true;
		}

		public override void SaveInstanceState(ISettings settings, string keyPath)
		{
			base.SaveInstanceState(settings, keyPath);
			// The selection is saved as an index, -1 when nothing is selected, so it can be
			// restored onto rebuilt items.
			SaveInstanceStateInt(settings, keyPath, nameof(SelectedItemIndex), ChildViewIndex(_selectedItem));
		}

		public override void RestoreInstanceState(ISettings settings, string keyPath)
		{
			base.RestoreInstanceState(settings, keyPath);
			// A missing key gives -1; ChildViewAt then gives the item, or none, and SelectItem
			// uses that as the selection.
			SelectItem(ChildViewAt(GetInstanceStateInt(settings, keyPath, nameof(SelectedItemIndex), -1)));
		}


		public virtual Color DefaultBackColor { get { return Color.LightGray; } }

		/// <summary>
		/// By default true, which means that the list view will support selection of layout views.
		/// This allows e.g. defining the appearance of a selected cell. If you disable item selection,
		/// then the app itself needs to handle click events for all items (e.g. to launch a content
		/// view on a mobile platform).
		/// </summary>
		public bool EnableItemSelection { get { return Get(true); } set { Set(value); } }

		/// <summary>
		/// By default false. When enabled, a press on an item will show it in selected appearance until the
		/// mouse button is released.
		/// </summary>
		public bool EnableItemPress { get { return Get(false); } set { Set(value); } }

		/// <summary>
		/// Color to use for normal cells.
		/// </summary>
		public virtual Color DefaultNormalItemBackColor { get { return Color.White; } }

		/// <summary>
		/// Color to use for selected cell(s).
		/// </summary>
		public virtual Color DefaultSelectedItemBackColor { get { return Color.LightSteelBlue; } }

		public virtual bool DefaultEnsureSelectedItemAlwaysInView { get { return true; } }

	
		public Color NormalItemBackColor { get { return Get(DefaultNormalItemBackColor); } set { Set(value); } }
		public Color SelectedItemBackColor { get { return Get(DefaultSelectedItemBackColor); } set { Set(value); } }
		public Color HoverItemBackColor { get { return Get(Color.Transparent); } set { Set(value); } }

		public int SpaceBetweenItems { get { return Get(1); } set { Set(value); } }


		public Color ActualHoverItemBackColor 
		{ 
			get 
			{ 
				var color = HoverItemBackColor;
				if (color == Color.Transparent) 
				{ 
					// With no hover color set, a quarter of the way from the normal to the
					// selected color is used.
					color = XUtils.Interpolate(NormalItemBackColor, SelectedItemBackColor, 0.25); 
				}
				return color; 
			}
		}

		public bool EnsureSelectedItemAlwaysInView { get { return Get(DefaultEnsureSelectedItemAlwaysInView); } set { Set(value); } }
		public string EmptyListMessage { get { return Get(""); } set { Set(value); } }
		public XContentAlignment EmptyListMessageAlignment { get { return Get(XContentAlignment.TopCenter); } set { Set(value); } }
		public bool SelectOnMouseDown { get { return Get(false); } set { Set(value); } }

		public override XView Add(XView childView)
    	{
			return AddItem(childView);
		}

		public override void Clear() 
		{
			// The selection is cleared before the items are removed, so deselect handling runs
			// while the item is still a child.
			SelectedItem = null;
			base.Clear();
		}

		/// <summary>
		/// Adds an item to the XListView, thereby adjusting margins of the item to provide a space between items.
		/// Also the item will be sized to fill the width of the XListView.
		/// </summary>
		public XView AddItem(XView view) 
		{
			// Each item's bottom margin is set to the item spacing, and this replaces any bottom
			// margin it had.
			view.Margins = view.Margins.WithBottomSetTo(SpaceBetweenItems);
			view.WidthFillParent = true;
			return base.Add(view);
		}

		/// <summary>
		/// Inserts an item into the XListView, thereby adjusting margins of the item to provide a space between items.
		/// Also the item will be sized to fill the width of the XListView.
		/// </summary>
		public XView InsertItem(int      index, XView view)
		{
			view.Margins = view.Margins.WithBottomSetTo(SpaceBetweenItems);
			view.WidthFillParent = true;
			return Insert(index, view);
		}

		/// <summary>
		/// Selects an item, deselecting the currently selected one first.
		/// </summary>
		public void SelectItem(XView view)
		{
			// Selection changes UI colors, so calls from other threads are sent to the UI thread.
			if (!OnUIThread)
			{
				RunOnUIThread(() => SelectItem(view));
				return;
			}

			if (_selectedItem == view)
			{
				return;
			}

			// deselect current item
			if (_selectedItem != null)
			{
				// The handler is removed before the colors are reset, so resetting BackColor
				// doesn't fire the handler and select it again.
				_selectedItem.PropertyChanged -= item_PropertyChanged;
				SetSelectedItemColors(_selectedItem, false);
				OnItemDeselected(_selectedItem);
			}

			// select new item
			if (EnableItemSelection)
			{
				_selectedItem = view;
				if (_selectedItem != null)
				{
					SetSelectedItemColors(_selectedItem, true);
					_selectedItem.PropertyChanged += item_PropertyChanged;
				}
				OnItemSelected(_selectedItem);
			}
			else
			{
				// With selection disabled, the old item is still deselected, but no item becomes
				// selected.
				_selectedItem = null;
			}
		}

		private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// If someone else changes the selected item's back color, the selected color is put
			// back.
			if (e.PropertyName == nameof(XView.BackColor))
			{
				SetSelectedItemColors(_selectedItem, true);
			}
		}

		public void UpdateItemColorsAll()
		{
			foreach (var child in ChildViews) UpdateItemColors(child);
		}

		public void UpdateItemColors(XView childView)
		{
			SetSelectedItemColors(childView, childView == SelectedItem);
		}

		public void SetSelectedItemColors(XView item, bool selected)
		{
			if (selected)
			{
				if (item.BackColor != SelectedItemBackColor)
				{
					// The item's own color is stored only once, so selecting again doesn't
					// overwrite it with the selected color.
					if (!item.HasProperty("#OriginalBackColor")) item.SetProperty("#OriginalBackColor", item.BackColor);
					item.BackColor = SelectedItemBackColor;
				}
			}
			else
			{
				// A "NormalItemBackColor" property on an item takes priority over the stored
				// original and the list default.
				if (item.HasProperty("NormalItemBackColor"))
				{
					item.BackColor = item.GetProperty("NormalItemBackColor", NormalItemBackColor);
				}
				else if (item.HasProperty("#OriginalBackColor"))
				{
					item.BackColor = item.GetProperty("#OriginalBackColor", NormalItemBackColor);
					// The stored original is removed after use, so the next selection stores a
					// fresh one.
					item.RemoveProperty("#OriginalBackColor");
				}
				else
				{
					item.BackColor = NormalItemBackColor;
				}
			}
		}

		public void SetHoverItemColors(XView item, bool hover, bool wasPressed = false)
		{
			// The selected item keeps its color during hover and press.
			if (item == SelectedItem)
			{
				return;
			}
			else if (EnableItemPress & wasPressed)
			{
				if (!item.HasProperty("#OriginalBackColor")) item.SetProperty("#OriginalBackColor", item.BackColor);
				item.BackColor = SelectedItemBackColor;
			}
			else if (hover)
			{
				if (!item.HasProperty("#OriginalBackColor")) item.SetProperty("#OriginalBackColor", item.BackColor);
				item.BackColor = ActualHoverItemBackColor;
			}
			else
			{
				SetSelectedItemColors(item, false);
			}
		}

		/// <summary>
		/// Gets or sets the selected item.
		/// </summary>
		public XView SelectedItem
		{
			get 
			{
				// A selected item that is no longer a child is reported through the log and read
				// as no selection.
				if (!XLog.Assert(_selectedItem == null || ChildViews.Contains(_selectedItem), $"Selected item not in list view '{_selectedItem}'"))
				{
					return null;
				}
				return _selectedItem; 
			}
			set 
			{ 
				if (value != _selectedItem)
				{
					SelectItem(value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the index of the selected item, or -1 if no item is selected.
		/// </summary>
		public int SelectedItemIndex 
		{ 
			get
			{
				if (_selectedItem == null) return -1;
				return IndexOf(_selectedItem);
			}
			set
			{
				SelectItem(ChildViewAt(value));
			}
		}

		/// <summary>
		/// Gets the index of the view, or -1 if not a child view of this laout.
		/// </summary>
		public int IndexOf(XView view)
		{
			for (int i = 0; i < ChildViews.Count; i++)
			{
				if (ChildViews[i] == view)
				{
					return i;
				}
			}
			return -1;
		}

		protected override void OnUIEvent(XViewUIEventArgs args)
		{
			base.OnUIEvent(args);

			if (args.View == this)
			{
				return;
			}
			if (!XLog.Assert(ChildViews.Contains(args.View), nameof(OnUIEvent)))
			{
				return;
			}
			if (args.EventType ==  XViewUIEventType.Click)
			{
				// With SelectOnMouseDown the selection already happened on mouse down, so a click
				// only raises the click event.
				if (!SelectOnMouseDown) SelectItem(args.View);
				OnItemClicked(args.View);
				return;
			}
			else if (args.EventType == XViewUIEventType.MouseDown)
			{
				if (SelectOnMouseDown)
				{
					SelectItem(args.View);
					return;
				}
				else if (EnableItemPress)
				{
					SetHoverItemColors(args.View, false, true);
					return;
				}
			}
			else if (args.EventType == XViewUIEventType.MouseUp)
			{
				if (EnableItemPress)
				{
					// On release the hover color stays only if selection is enabled; otherwise the
					// normal color is restored.
					SetHoverItemColors(args.View, EnableItemSelection, false);
					return;
				}
			}
			else if (args.EventType == XViewUIEventType.MouseEnter)
			{
				SetHoverItemColors(args.View, true, false);
				return;
			}
			else if (args.EventType == XViewUIEventType.MouseLeave)
			{
				SetHoverItemColors(args.View, false, false);
				return;
			}
			else if (args.EventType == XViewUIEventType.Cancel)
			{
				if (EnableItemPress)
				{
					SetHoverItemColors(args.View, EnableItemSelection, false);
				}
			}		
		}

		/// <summary>
		/// Scrolls the selected item into view
		/// </summary>
		public void ScrollSelectedItemIntoView() 
		{
			if (SelectedItem != null)
			{
				ScrollIntoViewVertical(SelectedItem);
			}
		}


		#region Events //////////////////////////////////////////

		public event EventHandler<XViewUIEventArgs> ItemSelected;
		public event EventHandler<XViewUIEventArgs> ItemDeselected;
		/// <summary>
		/// Raised for each click on an item, also where item selection is disabled.
		/// </summary>
		public event EventHandler<XViewUIEventArgs> ItemClicked;

		protected virtual void OnItemSelected(XView view)
		{
			if (view != null && EnsureSelectedItemAlwaysInView)
			{
				ScrollIntoViewVertical(view);
			}
			if (view != null)
			{
				// The "#SelectedItem" flag lets an item's own bindings react to being selected.
				view.SetProperty("#SelectedItem", true);
			}
			ItemSelected?.Invoke(this, new XViewUIEventArgs(view, XViewUIEventType.Selected));
		}

		protected virtual void OnItemDeselected(XView view)
		{
			if (view != null && view.HasProperty("#SelectedItem"))
			{
				view.SetProperty("#SelectedItem", false);
			}
			ItemDeselected?.Invoke(this, new XViewUIEventArgs(view, XViewUIEventType.Deselected));
		}

		protected virtual void OnItemClicked(XView view)
		{
			ItemClicked?.Invoke(this, new XViewUIEventArgs(view, XViewUIEventType.Selected));
		}

		protected override void OnChildViewsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			base.OnChildViewsChanged(sender, e);

			// set selected item colors
			if (e.NewItems != null)
			{   
				foreach (XView newItem in e.NewItems)
				{
					// New items get their own "NormalItemBackColor" if they have one, or else the
					// list default when they have no color of their own.
					if (newItem.HasProperty(nameof(NormalItemBackColor)))
					{
						newItem.BackColor = newItem.GetProperty(nameof(NormalItemBackColor), default(Color));
					}
					else if (newItem.BackColor == Color.Transparent)
					{
						newItem.BackColor = NormalItemBackColor;
					}
				}
			}

			// check if the current selection is affected by this change
			if (_selectedItem != null)
			{
				if (e.Action == NotifyCollectionChangedAction.Move)
				{
					// After a move, SelectItem returns at once because the item is the same, so a
					// move leaves the selection as it is.
					SelectItem(_selectedItem);
				}
				else if (e.Action == NotifyCollectionChangedAction.Reset || (e.OldItems != null) && e.OldItems.Contains(_selectedItem))
				{
					// The removed item's handler is detached and the item is cleared directly
					// without resetting its colors; then deselect and a select of null are raised.
					_selectedItem.PropertyChanged -= item_PropertyChanged;
					var previousItem = _selectedItem;
					_selectedItem = null;
					OnItemDeselected(previousItem);
					OnItemSelected(_selectedItem);
				}
			}
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == nameof(EmptyListMessage) || propertyName == nameof(EmptyListMessageAlignment))
			{
				Invalidate();
			}
			else if (propertyName == nameof(EnableItemSelection))
			{
				if (!EnableItemSelection)
				{
					// Disabling selection clears any current selection.
					SelectItem(null);
				}
			}
			else if (propertyName == nameof(NormalItemBackColor))
			{
				UpdateItemColorsAll();
			}
		}
		#endregion //////////////////////////////////////////////


		#region layout_ ///////////////////////////////////////////
		protected override Size LayoutContent(Rectangle maxRect, bool calcPreferredSizeOnly)
		{
			var size = base.LayoutContent(maxRect, calcPreferredSizeOnly);

			// verify that the selected view is still visible
			if (!calcPreferredSizeOnly && _selectedItem != null)
			{
				// Each real layout pass scrolls the selected item back into view if that option is
				// set.
				if (EnsureSelectedItemAlwaysInView)
				{
					ScrollSelectedItemIntoView();
				}
			}
			return size;
		}
		#endregion ///////////////////////////////////////////////


		public override void OnDraw(XGraphics g)
		{
			base.OnDraw(g);
			if (ChildViewCount == 0 && !string.IsNullOrEmpty(EmptyListMessage))
			{
				g.DrawText(EmptyListMessage, Font, ContentRect, Color.Gray, EmptyListMessageAlignment);
			}
		}

		XView _selectedItem;
	}
}

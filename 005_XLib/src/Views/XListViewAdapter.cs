using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace XLib.Views
{
	/// <summary>
	/// Keeps the child views of a list view matched to an XCollection, one view per item, linking
	/// each view to its item through the "#ListItemObject" property and the item-to-view map.
	/// </summary>
	public class XListViewAdapter<T>
	{
		//
		// Properties
		//

		public XCollection<T> Collection
		{
			get
			{
				return _collection;
			}
			set
			{
				// Detach from the old collection first so its later changes no longer trigger
				// syncs for this adapter.
				if (_collection != null)
				{
					_collection.CollectionChanged -= Collection_CollectionChanged;
					_collection.CollectionSorted -= Collection_CollectionSorted;
				}
				_collection = value;
				if (_collection != null)
				{
					_collection.CollectionChanged += Collection_CollectionChanged;
					_collection.CollectionSorted += Collection_CollectionSorted;
				}

				// Ensure the code below is executed after any setter or binder has completed setting the collection up by adding it to the posted queue
				XObject.PostToBackgroundThread(() =>
				{
					Sync(true);
				});
			}
		}

		private XView _listView { get; set; }
		private XListView _xListView { get; set; }

		public CreateViewDelegate CreateItemView { get; private set; }

		public string EmptyListMessage
		{
			get { return _emptyListMessage; }
			set
			{
				if (_emptyListMessage != value)
				{
					_emptyListMessage = value;
					if (_xListView != null)
						_xListView.EmptyListMessage = EmptyListMessage;
				}
			}
		}


		public bool KeepCollectionSorted
		{
			get { return _keepCollectionSorted; }
		}

		public bool KeepListViewSorted
		{
			get { return _keepListViewSorted; }
			set
			{
				if (_keepListViewSorted != value)
				{
					_keepListViewSorted = value;
					Sort();
				}
			}
		}

		public Comparison<T> ItemComparison
		{
			set
			{
				_itemComparison = value;
				Sort();
			}
		}

		public T? SelectedItem
		{
			get
			{
				if (_xListView == null)
					return default(T);
				XView? v = _xListView.SelectedItem;
				if (v == null)
				{
					return default(T);
				}
				// The item is read back from the view's "#ListItemObject" property, so a view
				// without that link yields default(T).
				return v.GetProperty("#ListItemObject", default(T));
			}
			set
			{
				if (_xListView == null) return;
				// Assigning default(T) clears the selection; an item with no view in the map also
				// clears it, because TryGetValue leaves itemView null.
				if (EqualityComparer<T>.Default.Equals(value, default(T)!))
				{
					_xListView.SelectedItem = null;
				}
				else
				{
					XView? itemView;
					lock (_itemViewMap)
						_itemViewMap.TryGetValue(value, out itemView);

					_xListView.SelectedItem = itemView;
				}
			}
		}

		//
		// Events
		//

		public event Action? SelectedItemChanged;


		//
		// Variables
		//
		Dictionary<T, XView> _itemViewMap = new Dictionary<T, XView>();
		XDelayedTask? _delayedSelectedItemChanged;

		private string _emptyListMessage = "";

		private XCollection<T>? _collection;

		public ItemViewDelegate? OnListItemRemoved;
		bool _keepCollectionSorted = false;
		bool _keepListViewSorted = false;
		Comparison<T>? _itemComparison;


		//
		// Constructors
		//

		public XListViewAdapter(XCollection<T> items, XLinearLayoutView listView, CreateViewDelegate dataTemplateDelegate)
		{
			_listView = listView;
			_xListView = listView as XListView;
			CreateItemView = dataTemplateDelegate;
			// Deselection raises SelectedItemChanged only after 100 ms, so a deselect followed at
			// once by a select reports one change instead of two.
			_delayedSelectedItemChanged = new XDelayedTask(() =>
			{
				SelectedItemChanged?.Invoke();
			}, 100, true, true);
			if (_xListView != null)
			{
				_xListView.ItemDeselected += (s, e) =>
				{
					_delayedSelectedItemChanged.Start();
				};

				_xListView.ItemSelected += (s, e) =>
				{
					// A selection cancels the pending deselect notice and reports right away.
					_delayedSelectedItemChanged.Cancel();
					XObject.RunOnUIThread(() =>
					{
						SelectedItemChanged?.Invoke();
					});
				};
			}
			// Set before assigning Collection so WaitForSyncToFinish waits for the first sync
			// posted by the setter.
			_needWaitForSyncToFinish = true;
			Collection = items;
		}

		/// <summary>
		/// Polls at most about 100 ms plus 49 waits of 200 ms, roughly ten seconds, then returns
		/// even if the sync has not finished.
		/// </summary>
		public async Task WaitForSyncToFinish()
		{
			if (_needWaitForSyncToFinish)
			{
				//Give a few mSec before entering the loop
				int waits = 50;  //some number to prevent infinite loop
				await Task.Delay(100);
				while (_needWaitForSyncToFinish && --waits > 0)
				{
					await Task.Delay(200);
				}
			}
		}

		//
		// Event Handlers
		//
		private void Collection_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
		{
			if (!XLog.AssertArgumentNotNull(e, "Collection_CollectionChanged: e", nameof(Collection_CollectionChanged)))
				return;

			int old = e.OldItemsCount();
			int nw = e.NewItemsCount();
			int current = _listView.ChildViewCount;

			// A change of at most one item in either direction syncs at once on the UI thread;
			// larger changes go through the background Sync.
			if (Math.Abs(old - nw) <= 1)
			{
				XObject.RunOnUIThread(() =>
				{
					SyncNow(false);
				});
			}
			else
			{
				// With nw equal to 0 nothing is added, so clearing all views is enough and no
				// per-item Contains check is needed.
				bool clearAndLoad = (old == current || nw == 0);  //if current==old there are no other views except those old ones, so no need to waste time doing a Contains() on each item
				_needWaitForSyncToFinish = true;
				XObject.PostToBackgroundThread(() =>
				{
					Sync(clearAndLoad);
				});
			}
		}

		private void Collection_CollectionSorted(object? sender, EventArgs e)
		{
			SortListView();
		}

		private volatile bool _inSync = false;
		private volatile bool _needAnotherSync = false;
		private volatile bool _needWaitForSyncToFinish = false;
		private readonly object _lock = new object();
		private XDelayedTask? _delayedSync;

		/// <summary>
		/// A full clear-and-load cancels any pending delayed sync and runs now; an incremental sync
		/// is debounced by 100 ms so a burst of changes leads to one sync.
		/// </summary>
		void Sync(bool clearAndLoad)
		{
			if (_delayedSync == null)
				_delayedSync = new XDelayedTask(() => SyncNow(false), 100, false, true);  //use a delay to reduce multiple attempts to Sync
			if (clearAndLoad)
			{
				_delayedSync.Cancel();
				SyncNow(true);
			}
			else
			{
				_delayedSync.Start();
			}
		}


		// Collects the current state of the list view and the collection and then runs
		// the necessary actions to sync the two on the UI thread.
		private void SyncNow(bool clearAndLoad)
		{
			// Only one sync runs at a time; a request that arrives during a sync is remembered and
			// replayed once the current one ends.
			lock (_lock)
			{
				if (_inSync)
				{
					_needAnotherSync = true;
					return;
				}
				_inSync = true;
			}
			try
			{
				List<XView>? removeViews;
				// Works on a snapshot so the collection can change while views are built without
				// affecting this pass.
				IReadOnlyList<T>? newList = Collection?.SafeCopy() ?? new List<T>().AsReadOnly();
				if (_xListView != null)
				{
					XObject.RunOnUIThreadAndWait(() =>
					{
						_xListView.EmptyListMessage = "Loading...";
					});
				}

				if (clearAndLoad)
				{
					removeViews = null;
					lock (_itemViewMap)
						_itemViewMap.Clear();
					// Clear the selection before the views are removed, so it cannot point at a
					// discarded view.
					if (_xListView != null)
						SelectedItem = default(T);
					XObject.RunOnUIThreadAndWait(() =>
					{
						_listView.Clear();
						_listView.PerformLayout();
					});
				}
				else
				{

					ReadOnlyCollection<XView> currentViews = _listView.ChildViews.SafeCopy();
					removeViews = new List<XView>();

					// collect all viewss to be removed from the list view
					foreach (XView v in currentViews)
					{
						T itemObject = v.GetProperty<T?>("#ListItemObject", default(T?));
						// Views without an item link are kept; only views whose item has left the
						// collection are removed.
						if (itemObject != null && !newList.Contains(itemObject))
						{
							lock (_itemViewMap) _itemViewMap.Remove(itemObject);
							removeViews.Add(v);
						}
					}
				}

				// collect all items in the source that need a new associated View

				List<XView> addViews = new List<XView>();
				foreach (T item in newList)
				{
					bool createView;
					if (clearAndLoad)
					{
						createView = true;
					}
					else
					{
						lock (_itemViewMap)
							createView = !_itemViewMap.ContainsKey(item);
					}

					if (createView)
					{
						//some Items may get lost between the time that we release the lock 
						//and when we create and add the new Views, but delaying the lock can
						//  cause more items to get added before needed

						XView? itemView = null;
						XObject.RunOnUIThreadAndWait(() =>
						{
							itemView = CreateItemView(item);
						});
						// Only views that were really created are linked and added; a null result
						// is logged and the item is skipped.
						if (XLog.AssertNotNull(itemView, nameof(itemView), nameof(SyncNow)))
						{
							//Remember the link for when the item goes away
							itemView["#ListItemObject"] = item;
							lock (_itemViewMap) _itemViewMap[item] = itemView;
							addViews.Add(itemView);
						}
					}
				}


				// lock all layout processing while removing and adding so that it happens at the same time and doesn't jump around
				XObject.RunOnUIThreadAndWait(() =>
				{
					//remove all the no-longer-needed Views
					_listView.SuspendLayout();
					try
					{
						if (removeViews != null && removeViews.Count > 0)
						{
							foreach (XView? v in removeViews)
							{
								T? itemObject = v.GetProperty<T?>("#ListItemObject", default(T?));
								_listView.Remove(v);
								// Clear the link before OnListItemRemoved and Dispose, so a
								// removed view no longer refers to its item.
								v["#ListItemObject"] = default(T);
								OnListItemRemoved?.Invoke(itemObject, v);
								IDisposable? d = v as IDisposable;
								d?.Dispose();
							}
						}
						if (addViews != null && addViews.Count > 0)
						{
							_listView.AddRange(addViews);
						}
						if (_xListView != null)
							_xListView.EmptyListMessage = EmptyListMessage;

						Sort();
					}
					catch (Exception ex)
					{
						XLog.Error(ex);
					}
					finally
					{
						_listView.ResumeLayout();
					}
				});
			}
			catch (Exception ex2)
			{
				XLog.Error(ex2);
			}
			// After the flag is cleared, a sync requested during this pass is posted again with no
			// clear, so it only applies the difference.
			lock (_lock)
			{
				_inSync = false;
				if (_needAnotherSync)
				{
					_needAnotherSync = false;
					XObject.PostToBackgroundThread(() => Sync(false));
				}
			}
			_needWaitForSyncToFinish = false;
			if (clearAndLoad)
			{
				XMem.StartCollecting("XListViewAdapter");
			}
		}

		//
		// Public Methods
		//
		public void Sort()
		{
			if (KeepCollectionSorted && _itemComparison != null)
				Collection?.Sort(_itemComparison);
			SortListView();
		}

		private void SortListView(bool force = false)
		{
			// force is a parameter that no call shown here passes, so sorting happens only while
			// one of the Keep flags is set.
			if (KeepCollectionSorted || KeepListViewSorted || force)
			{
				if (_itemComparison == null)
				{
					_listView.ChildViews.Sort();
				}
				else
				{
					_listView.ChildViews.Sort(CompareItemViews);
				}
				_listView.RequiresLayout();
			}
		}

		//
		// Private Methods
		//

		private int CompareItemViews(XView? viewA, XView? viewB)
		{
			T a = viewA.GetProperty("#ListItemObject", default(T));
			T b = viewB.GetProperty("#ListItemObject", default(T));
			// Returns 0 when either item or the comparison is missing, so such views count as
			// equal.
			if (a == null || b == null || _itemComparison == null) return 0;   // should not happen
			return _itemComparison(a, b);
		}

		//
		// Delegates
		//

		public delegate XView CreateViewDelegate(T item);

		public delegate void ItemViewDelegate(T item, XView view);
	}
}

namespace XLib;

using System.Collections.Specialized;
using System.Linq;

/// <summary>
/// Provides a collection the supports element insertion and removal from other
/// threads. Thread safety is maintained through locks.
/// </summary>
/// <typeparam name="T"></typeparam>
public class XCollection<T> : System.Collections.Generic.ICollection<T>
{
    /// <summary>
    /// _list is also the lock object for every member that locks; all changes to it and to
    /// _safeCopy happen under that lock.
    /// </summary>
    private readonly System.Collections.Generic.List<T> _list = [];
    /// <summary>
    /// Cached read-only snapshot. Every mutation sets it to null, so the next SafeCopy call
    /// rebuilds it from the current contents.
    /// </summary>
    private System.Collections.ObjectModel.ReadOnlyCollection<T>? _safeCopy;
    private readonly bool _maintainSafeCopy;
    private readonly System.Comparison<T>? _sortComparison;
    private readonly bool _autoSort;

    public event System.EventHandler<NotifyCollectionChangedEventArgs>? CollectionChanged;
    public event System.EventHandler? CollectionSorted;

    /// <summary>
    /// When false, no CollectionChanged or CollectionSorted events are raised. It is checked both
    /// before building event args and again when raising.
    /// </summary>
    public bool NotifyChangeEvents = true;

    /// <summary>
    /// Create safe collection.
    /// </summary>
    /// <param name="maintainSafeCopy">Indicates whether a safe copy should be
    /// maintained.</param>
    public XCollection(bool maintainSafeCopy = false)
    {
        _maintainSafeCopy = maintainSafeCopy;
        NotifyOnUIThread = false;    // Default to off
    }

    /// <summary>
    /// Create safe sorted collection.
    /// </summary>
    /// <param name="maintainSafeCopy">Indicates whether a safe copy should be maintained.</param>
    /// <param name="comparison">Comparison delegate used to sort the collection.</param>
    /// <param name="autoSort">Indicates whether the collection should be sorted on any changes.</param>
    public XCollection(bool maintainSafeCopy, System.Comparison<T> comparison, bool autoSort = true)
    {
        _maintainSafeCopy = maintainSafeCopy;
        _sortComparison = comparison;
        _autoSort = autoSort;
        NotifyOnUIThread = false;    // Default to off
    }

    /// <summary>
    /// Returns true if the collection is capable of keeping and thread-safe
    /// copy.
    /// </summary>
    public bool MaintainSafeCopy { get { return _maintainSafeCopy; } }

    /// <summary>
    /// Calls list sort using the stored comparison function if the autosort
    /// flag is set. This method is thread agnostic so the calling method is
    /// responsible for making the call on the UI thread.
    /// </summary>
    private void AutoSortIfEnabled()
    {
        // Called only while the lock is held, from Add, AddRange, ReplaceAll and Update. Insert
        // and Move never re-sort.
        if (!_autoSort)
            return;

        // Without a comparison, List.Sort uses the default comparer of T, which throws if T has no
        // default ordering.
        if (_sortComparison is null)
            _list.Sort();
        else
            _list.Sort(_sortComparison);
        _safeCopy = null;
    }

    /// <summary>
    /// True when we want an  event posted to the UI thread.
    /// </summary>
    public bool NotifyOnUIThread { get; set; }

    /// <summary>
    /// Adds the item to the list. Notifies via CollectionChanged event if
    /// successful.
    /// </summary>
    /// <param name="item"></param>
    public void Add(T item)
    {
        int newIndex;
        lock (_list)
        {
            // Captured before the add. With auto-sort on, the item may end up at another position
            // once sorted, so the index is taken again after sorting.
            newIndex = _list.Count;
            _list.Add(item);
            _safeCopy = null;
            AutoSortIfEnabled();
            if (_autoSort)
                newIndex = _list.IndexOf(item);
        }

        // Events are raised after the lock is released, so handlers never run while holding it.
        if (!NotifyChangeEvents)
            return;
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, newIndex));
    }

    /// <summary>
    /// Clears the list. Notifies via CollectionChanged event if successful.
    /// </summary>
    public void Clear()
    {
        System.Collections.Generic.List<T> oldList;
        lock (_list)
        {
            // Copied under the lock so the Remove event can list the cleared items after the lock
            // is released.
            oldList = new(_list);
            _list.Clear();
            _safeCopy = null;
        }

        if (!NotifyChangeEvents)
            return;
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldList));
    }

    /// <summary>
    /// Determines whether the specified item is valid within the collection.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool Contains(T item)
    {
        lock (_list)
            return _list.Contains(item);
    }

    /// <summary>
    /// Copies the collection to the specified array.
    /// </summary>
    /// <param name="array"></param>
    /// <param name="arrayIndex"></param>
    public void CopyTo(T[] array, int arrayIndex)
    {
        lock (_list)
            _list.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection. Uses a safe
    /// copy if maintained thus returning a readonly collection.
    /// </summary>
    /// <returns></returns>
    public System.Collections.Generic.IEnumerator<T> GetEnumerator()
    {
        // Without a maintained safe copy, this enumerates a copy taken under the lock, so other
        // threads may add or remove items meanwhile.
        if (!MaintainSafeCopy)
        {
            return OwnSafeCopy().GetEnumerator();
        }

        // The cached snapshot is returned until the next mutation, so enumeration sees a fixed set
        // of items.
        return SafeCopy().GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// Removes the specified item. Notifies via CollectionChanged event if
    /// successful.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public bool Remove(T item)
    {
        int oldIndex;
        lock (_list)
        {
            // List.Remove deletes the first equal item, which is the one at oldIndex, so the
            // reported index matches.
            oldIndex = _list.IndexOf(item);
            if( oldIndex < 0)
                return false;

            _list.Remove(item);
            _safeCopy = null;
        }

        if (!NotifyChangeEvents)
            return true;
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, oldIndex));
        return true;
    }

    /// <summary>
    /// Gets a count of the elements in the collection.
    /// </summary>
    public int Count
    {
        get { return _list.Count; }
    }

    public bool IsReadOnly => false;

    /// <summary>
    /// Returns the index of the specified item in the collection.
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public int IndexOf(T item)
    {
        lock (_list)
            return _list.IndexOf(item);
    }

    /// <summary>
    /// Returns the item at the specified index.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public T this[int index]
    {
        get
        {
            lock (_list)
            {
                // A negative index counts from the end: with 5 items, -1 gives index 4 and -2
                // gives index 3.
                if (index < 0)
                    index = _list.Count + index;

                return _list[index];
            }
        }
    }

    /// <summary>
    /// Sorts the list using the default or current comparer. Notifies via
    /// CollectionSorted event if successful.
    /// </summary>
    public void Sort()
    {
        lock (_list)
        {
            if (_sortComparison is null)
                _list.Sort();
            else
                _list.Sort(_sortComparison);
            _safeCopy = null;
        }

        if (NotifyChangeEvents)
            OnCollectionSorted();
    }

    /// <summary>
    /// Sorts the list using the specified comparer. Notifies via CollectionSorted event if successful.
    /// </summary>
    /// <param name="comparison"></param>
    public void Sort(System.Comparison<T> comparison)
    {
        lock (_list)
        {
            // A null comparison falls back to the stored comparison, then to the default comparer.
            // The stored comparison is never replaced.
            if (comparison is not null)
                _list.Sort(comparison);
            else if (_sortComparison is not null)
                _list.Sort(_sortComparison);
            else
                _list.Sort();

        _safeCopy = null;
        }

        if (NotifyChangeEvents)
            OnCollectionSorted();
    }

    /// <summary>
    /// Raises the CollectionChanged event.
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (!NotifyChangeEvents)
            return;

        try
        {
            // When posted, handlers run after this method returns, so a handler may see the
            // collection already changed again.
            if (NotifyOnUIThread && !XObject.OnUIThread)
                XObject.PostToUIThread(() => CollectionChanged?.Invoke(this, e));
            else
                CollectionChanged?.Invoke(this, e);
        }
        catch (System.Exception ex)
        {
            // Exceptions from handlers invoked directly are logged and not rethrown. A posted
            // handler runs outside this try.
            XLog.Error(ex);
        }
    }

    /// <summary>
    /// Raises the CollectionSorted event.
    /// </summary>
    protected virtual void OnCollectionSorted()
    {
        if (!NotifyChangeEvents)
            return;

        try
        {
            if (NotifyOnUIThread && !XObject.OnUIThread)
                XObject.PostToUIThread(() => CollectionSorted?.Invoke(this, new System.EventArgs()));
            else
                CollectionSorted?.Invoke(this, new System.EventArgs());
        }
        catch (System.Exception ex)
        {
            XLog.Error(ex);
        }
    }

    /// <summary>
    /// Adds the specified collection. Notifies via CollectionChanged event if successful.
    /// </summary>
    /// <param name="range"></param>
    public void AddRange(System.Collections.Generic.IEnumerable<T>? range)
    {
        if (range is null) return;

        lock (_list)
        {
            _list.AddRange(range);
            _safeCopy = null;
            AutoSortIfEnabled();
        }

        if (NotifyChangeEvents)
        {
            System.Collections.Generic.List<T> addedItems = new(range);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems));
        }
    }

    /// <summary>
    /// Replaces all elements in the collection with the elements in range.
    /// Notifies via CollectionChanged event if successful.
    /// </summary>
    /// <param name="range"></param>
    public void ReplaceAll(System.Collections.Generic.IEnumerable<T>? range)
    {
        System.Collections.Generic.List<T> newItems, oldItems;

        lock (_list)
        {
            // Both lists are copied under the lock, so the Replace event carries the contents as
            // they were at the swap.
            newItems = range is not null ? new(range) : [];
            oldItems = new(_list);
            _list.Clear();
            if (range is not null)
                _list.AddRange(range);
            _safeCopy = null;
            AutoSortIfEnabled();
        }

        if (NotifyChangeEvents)
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItems, oldItems));
    }

    /// <summary>
    /// Remove the item at the specified index. Notifies via CollectionChanged
    /// event if successful.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public bool RemoveAt(int index)
    {
        T? item;
        lock (_list)
        {
            // Out-of-range indices return false instead of throwing, unlike the indexer.
            if (index < 0 || index >= _list.Count)
                return false;

            item = _list[index];
            _list.Remove(item);
            _safeCopy = null;
        }

        if (NotifyChangeEvents)
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Remove, item, index));

        return true;
    }

    /// <summary>
    /// Returns a read only (immutable) copy of the collection. Collection is a
    /// fixed size but the objects contained are still mutable.
    /// </summary>
    /// <returns></returns>
    public System.Collections.ObjectModel.ReadOnlyCollection<T> SafeCopy()
    {
        lock (_list)
        {
            if (MaintainSafeCopy)
            {
                // Returns the same instance until a mutation clears _safeCopy. The wrapped list is
                // a private copy, so later changes never show through it.
                _safeCopy ??= new(new System.Collections.Generic.List<T>(_list));
                return _safeCopy;
            }

            // Without caching, each call allocates a new snapshot.
            return new(new System.Collections.Generic.List<T>(_list));
        }
    }

    /// <summary>
    /// Returns an copy of the internal list made under lock. Items in the copy
    /// are reference equal to those inside this collection.
    /// </summary>
    /// <returns></returns>
    public System.Collections.Generic.List<T> OwnSafeCopy()
    {
        // A new list on each call. The caller owns it and can change it without affecting this
        // collection.
        lock (_list)
            return new(_list);
    }

    /// <summary>
    /// Moves the item at the specified index to a new location in the
    /// collection. Notifies via CollectionChanged event if successful.
    /// </summary>
    /// <param name="oldIndex"></param>
    /// <param name="newIndex"></param>
    public void Move(int oldIndex, int newIndex)
    {
        T item;
        lock (_list)
        {
            // Equal indices return before any change and raise no event.
            if (oldIndex == newIndex)
                return;

            item = _list[oldIndex];

            _list.RemoveAt(oldIndex);

            // newIndex is a position in the list before removal. Moving A from 0 to 2 in [A,B,C,D]
            // removes A to give [B,C,D], then inserts at 1 to give [B,A,C,D].
            if (oldIndex < newIndex)
                _list.Insert(--newIndex, item);
            else
                _list.Insert(newIndex, item);
            _safeCopy = null;
        }

        if (NotifyChangeEvents)
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
    }

    /// <summary>
    /// Inserts the item at the specified index to a new location in the
    /// collection. Notifies via CollectionChanged event if successful.
    /// </summary>
    /// <param name="index"></param>
    /// <param name="item"></param>
    public void Insert(int index, T item)
    {
        lock (_list)
        {
            _list.Insert(index, item);
            _safeCopy = null;
        }

        if (NotifyChangeEvents)
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
    }

    /// <summary>
    /// Updates the collection with the given content.  No events emitted if the collections are equal (even if in different order).
    /// </summary>
    /// <param name="source"></param>
    public void Update(System.Collections.Generic.IReadOnlyList<T> source)
    {
        // Example: [A,B,C] updated with [C,D] removes A and B and appends D, giving [C,D] and one
        // Replace event with added [D] and removed [A,B].
        System.Collections.Generic.List<T> removedItems = [], addedItems = [];
        lock (_list)
        {
            // Items missing from source are removed first. Source items not already present are
            // then appended in source order, and kept items keep their relative order.
            foreach (T desItem in _list)
                if (!source.Contains(desItem))
                    removedItems.Add(desItem);
            foreach (T removeItem in removedItems)
                _list.Remove(removeItem);

            foreach (T addItem in source)
            {
                // Checked against the list as it grows, so an item repeated in source is added
                // only once.
                if (_list.Contains(addItem))
                    continue;
                addedItems.Add(addItem);
                _list.Add(addItem);
            }
            // The cache is cleared and the list re-sorted only when something changed, so an equal
            // source leaves the snapshot in place.
            if (removedItems.Count > 0 || addedItems.Count > 0)
            {
                _safeCopy = null;
                AutoSortIfEnabled();
            }
        }

        if (NotifyChangeEvents && (removedItems.Count > 0 || addedItems.Count > 0))
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, addedItems, removedItems));
    }

    /// <summary>
    /// Finds the first element in the collection that pass the predicate.
    /// </summary>
    /// <param name="predicate">Function that passes an element and returns true if the element succeeds</param>
    /// <returns>The first element in the collection that pass the predicate; default if there is no such element.</returns>
    public T? Find(System.Predicate<T> predicate)
    {
        // The predicate runs under the lock, so it must not wait on another thread that uses this
        // collection.
        lock (_list)
            return _list.Find(predicate);
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// An <see cref="ObservableCollection{T}"/> that can defer its change
/// notifications, so a batch of changes answers <em>one</em> aggregate
/// <see cref="INotifyCollectionChanged.CollectionChanged"/> rather than one
/// notification per <c>Add</c>/<c>Remove</c>/<c>Clear</c>.
/// </summary>
public class BulkObservableCollection<T> : ObservableCollection<T>
{
    /// <summary>
    /// Nesting depth of open scopes; notifications go out only at depth zero.
    /// </summary>
    private int _suppressDepth;
    /// <summary>
    /// Records that a change was suppressed, so an empty scope raises nothing.
    /// </summary>
    private bool _dirty;

    private static readonly PropertyChangedEventArgs CountChangedArgs = new(nameof(Count));
    private static readonly PropertyChangedEventArgs IndexerChangedArgs = new("Item[]");

    public BulkObservableCollection()
    {
    }

    /// <summary>
    /// Fills through the base constructor, so no notifications are raised.
    /// </summary>
    public BulkObservableCollection(IEnumerable<T> collection)
        : base(collection)
    {
    }

    /// <summary>
    /// Opens a bulk-update scope: every change made before the returned handle
    /// is disposed answers a single aggregate notification on dispose instead of
    /// one per call. Scopes nest (depth-counted) — only the outermost dispose
    /// fires anything, and only if something changed. The notification is a
    /// Count/indexer property-change plus a single
    /// <see cref="NotifyCollectionChangedAction.Reset"/>.
    /// </summary>
    public IDisposable BeginBulkUpdate()
    {
        // The depth rises before the scope exists; every handle must be disposed exactly once,
        // otherwise notifications stay suppressed for good.
        _suppressDepth++;
        return new BulkScope(this);
    }

    /// <summary>
    /// Appends every item under a single deferred notification.
    /// </summary>
    public void AddRange(IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);

        using (BeginBulkUpdate())
        {
            foreach (T item in items)
                Add(item);
        }
    }

    /// <summary>
    /// Clears and refills from <paramref name="items"/> under one suppressed
    /// scope, then answers a single aggregate notification, so no consumer sees
    /// the intermediate states of the swap.
    /// </summary>
    public void ReplaceAll(IEnumerable<T> items)
    {
        ArgumentNullException.ThrowIfNull(items);

        using (BeginBulkUpdate())
        {
            // Clear and refill raise one Reset at the end instead of a Reset followed by one Add
            // per item.
            Clear();
            foreach (T item in items)
                Add(item);
        }
    }

    /// <summary>
    /// While any <see cref="BeginBulkUpdate"/> scope is open, swallow the
    /// notification (remembering that <em>something</em> changed) instead of
    /// forwarding it; otherwise behave exactly like
    /// <see cref="ObservableCollection{T}"/>.
    /// </summary>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (_suppressDepth > 0)
        {
            _dirty = true;
            return;
        }

        base.OnCollectionChanged(e);
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (_suppressDepth > 0)
        {
            _dirty = true;
            return;
        }

        base.OnPropertyChanged(e);
    }

    private void EndBulkUpdate()
    {
        // Only the outermost dispose reaches zero; inner disposes just lower the depth.
        if (--_suppressDepth > 0 || !_dirty)
            return;

        _dirty = false;
        // Goes through base methods, as this class's overrides would suppress again if the depth
        // were still above zero.
        base.OnPropertyChanged(CountChangedArgs);
        base.OnPropertyChanged(IndexerChangedArgs);
        // Reset, because individual adds and removes were not kept and listeners must rebuild.
        base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    private sealed class BulkScope : IDisposable
    {
        private BulkObservableCollection<T> _owner;

        internal BulkScope(BulkObservableCollection<T> owner)
        {
            _owner = owner;
        }

        public void Dispose()
        {
            // The owner is dropped after the first call, so disposing twice does not lower the
            // depth twice.
            _owner?.EndBulkUpdate();
            _owner = null;
        }
    }
}

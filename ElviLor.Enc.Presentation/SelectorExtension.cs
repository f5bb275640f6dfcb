/*
 * Keeps a bindable IList and a selector's multi-selection in step in both directions. Setting the
 * attached property creates a Synchronizer stored on the selector, detaching any previous one
 * first. The Synchronizer copies the list into the view's selection, then maps SelectionChanged
 * added and removed items onto the list, and list CollectionChanged events onto the view's
 * SelectedItems. A shared _syncing flag drops the events that each side's own updates raise on the
 * other side.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ElviLor.Enc.Presentation;

public static class SelectorExtension
{
    private sealed class Synchronizer
    {
        private readonly Selector _selector;
        private readonly IList _list;
        /// <summary>
        /// True while one side is being written, so the echo from the other side is ignored instead
        /// of bouncing back.
        /// </summary>
        private bool _syncing;

        internal Synchronizer(Selector selector, IList list)
        {
            _selector = selector;
            _list = list;
            _selector.SelectionChanged += OnSelectionChanged;
            if (_list is INotifyCollectionChanged notify)
            {
                notify.CollectionChanged += OnListChanged;
            }

            PushListToView();
        }

        internal void Detach()
        {
            _selector.SelectionChanged -= OnSelectionChanged;
            if (_list is INotifyCollectionChanged notify)
            {
                notify.CollectionChanged -= OnListChanged;
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles from nested selectors (a ComboBox in a row or item); only
            // the selector's own changes reach the list.
            if (_syncing || !ReferenceEquals(e.OriginalSource, _selector))
            {
                return;
            }

            _syncing = true;
            try
            {
                // Removals run before additions, and the Contains check keeps the list free of
                // duplicates. Example: with A selected, ctrl-clicking B gives AddedItems [B] and
                // no removals, so B is appended and A stays.
                foreach (var item in e.RemovedItems)
                {
                    _list.Remove(item);
                }

                foreach (var item in e.AddedItems)
                {
                    if (!_list.Contains(item))
                    {
                        _list.Add(item);
                    }
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        private void OnListChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncing)
            {
                return;
            }

            _syncing = true;
            try
            {
                // Reset carries no item lists, so the whole view selection is rebuilt from the
                // list.
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    PushListToViewCore();
                    return;
                }

                var current = GetViewSelectedItems(_selector);
                if (current is null)
                {
                    return;
                }

                // Old items are deselected, then new items are selected unless already selected. A
                // Move lists the same item in both, so it ends up selected.
                if (e.OldItems is not null)
                {
                    foreach (var item in e.OldItems)
                    {
                        current.Remove(item);
                    }
                }

                if (e.NewItems is not null)
                {
                    foreach (var item in e.NewItems)
                    {
                        if (!current.Contains(item))
                        {
                            current.Add(item);
                        }
                    }
                }
            }
            finally
            {
                _syncing = false;
            }
        }

        /// <summary>
        /// Called from the constructor, so at attach time the bound list decides the initial
        /// selection.
        /// </summary>
        private void PushListToView()
        {
            _syncing = true;
            try
            {
                PushListToViewCore();
            }
            finally
            {
                _syncing = false;
            }
        }

        private void PushListToViewCore()
        {
            var current = GetViewSelectedItems(_selector);
            if (current is null)
            {
                return;
            }

            // Both callers set _syncing, so any SelectionChanged raised by this Clear and Add is
            // ignored. Otherwise the cleared items would be removed from the bound list while it
            // is being copied.
            current.Clear();
            foreach (var item in _list)
            {
                current.Add(item);
            }
        }
    }

    public static readonly DependencyProperty BindableSelectedItemsProperty =
        DependencyProperty.RegisterAttached(
            "BindableSelectedItems",
            typeof(IList),
            typeof(SelectorExtension),
            new PropertyMetadata(null, OnBindableSelectedItemsChanged));

    private static readonly DependencyProperty SynchronizerProperty =
        DependencyProperty.RegisterAttached(
            "Synchronizer",
            typeof(Synchronizer),
            typeof(SelectorExtension));

    public static void SetBindableSelectedItems(DependencyObject target, IList? value)
        => target.SetValue(BindableSelectedItemsProperty, value);

    public static IList? GetBindableSelectedItems(DependencyObject target)
        => (IList?)target.GetValue(BindableSelectedItemsProperty);

    private static void OnBindableSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Selector selector)
        {
            return;
        }

        // Each selector holds at most one synchronizer. Detaching first stops the old list and
        // handlers from reaching the selector, and a null new value leaves it detached.
        if (selector.GetValue(SynchronizerProperty) is Synchronizer existing)
        {
            existing.Detach();
            selector.ClearValue(SynchronizerProperty);
        }

        if (e.NewValue is IList list)
        {
            selector.SetValue(SynchronizerProperty, new Synchronizer(selector, list));
        }
    }

    /// <summary>
    /// DataGrid is a MultiSelector. Other selectors yield null, and then view-side updates are
    /// skipped, while selection changes still reach the list.
    /// </summary>
    private static IList? GetViewSelectedItems(Selector selector)
    {
        return selector switch
        {
            ListBox listBox => listBox.SelectedItems,
            MultiSelector multiSelector => multiSelector.SelectedItems,
            _ => null,
        };
    }
}

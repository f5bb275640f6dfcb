/*
 * Keeps undo and redo histories as two lists whose last element is the top. Each holds IUndoUnit
 * objects that can reverse and reapply one edit. Push and PushProperty record a unit, clear the
 * redo list and drop the oldest entries beyond Limit. Inside BeginBatch scopes, units are
 * collected and added as one composite when the outermost scope ends. TrackCollection turns the
 * change notifications of an observable list into units. Undo and Redo move the top unit between
 * the lists, and _isPerforming makes pushes and collection events be ignored while a unit runs, so
 * replaying an edit does not record a new one.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using ElviLor.Enc.Common;
using Microsoft.Extensions.Logging;

using CommunityToolkit.Mvvm.Input;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 반응 상태 기반 편집 명령을 위한 undo/redo 스택 구현입니다. 스택은 UI 책임을 갖지 않으며,
/// 퍼사드는 <see cref="UndoCommand"/> 및 <see cref="RedoCommand"/>를 조합합니다.
/// </summary>
public class UndoService : IUndoService
{
    private readonly List<IUndoUnit> _undoStack = new();
    private readonly List<IUndoUnit> _redoStack = new();
    private readonly RelayCommand _undoCommand;
    private readonly RelayCommand _redoCommand;
    private BatchScope? _batch;
    private int _limit = 100;
    private bool _isPerforming;

    public UndoService()
    {
        _undoCommand = new RelayCommand(Undo, () => CanUndo);
        _redoCommand = new RelayCommand(Redo, () => CanRedo);
    }

    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;
    /// <inheritdoc/>
    public bool CanUndo => _undoStack.Count > 0;
    /// <inheritdoc/>
    public bool CanRedo => _redoStack.Count > 0;
    /// <inheritdoc/>
    public bool IsPerforming => _isPerforming;
    /// <inheritdoc/>
    public int Limit
    {
        get => _limit;
        set
        {
            // Values below 1 become 1 (0 or -5 give 1), and a lowered limit trims the oldest undo
            // entries at once.
            _limit = Math.Max(1, value);
            TrimToLimit();
        }
    }
    /// <inheritdoc/>
    public ICommand UndoCommand => _undoCommand;
    /// <inheritdoc/>
    public ICommand RedoCommand => _redoCommand;

    /// <inheritdoc/>
    public void Push(IUndoUnit unit)
    {
        ArgumentNullException.ThrowIfNull(unit);
        // Setters and collections changed by a running Undo or Redo would otherwise push new units
        // and wipe the redo list.
        if (_isPerforming)
        {
            return;
        }
        if (_batch is not null)
        {
            // Units inside a batch leave both lists untouched until CompleteBatch.
            _batch.Units.Add(unit);
            return;
        }

        _undoStack.Add(unit);
        // A new edit makes the redo history invalid.
        _redoStack.Clear();
        TrimToLimit();
        NotifyStateChanged();
    }

    /// <inheritdoc/>
    public void PushProperty<T>(Action<T> setter, T oldValue, T newValue, string? description = null)
    {
        ArgumentNullException.ThrowIfNull(setter);
        // The old and new values are captured now; undo calls setter(oldValue), and redo calls
        // setter(newValue).
        Push(new DelegateUndoUnit(() => setter(oldValue), () => setter(newValue), description));
    }

    /// <inheritdoc/>
    public IDisposable BeginBatch(string? description = null)
    {
        // The new scope remembers the current one as its parent, so nested batches are merged into
        // the enclosing batch when they end.
        _batch = new BatchScope(this, _batch, description);
        return _batch;
    }

    /// <inheritdoc/>
    public IDisposable TrackCollection<T>(IList<T> collection, string? description = null)
    {
        if (collection is not INotifyCollectionChanged notifying)
        {
            throw new ArgumentException("컬렉션이 INotifyCollectionChanged를 구현해야 합니다.", nameof(collection));
        }

        // The handler closes over the collection and description; disposing the returned object
        // unsubscribes it.
        NotifyCollectionChangedEventHandler handler = (_, e) => OnTrackedCollectionChanged(collection, e, description);
        notifying.CollectionChanged += handler;
        return new DelegateDisposable(() => notifying.CollectionChanged -= handler);
    }

    /// <inheritdoc/>
    public void Undo()
    {
        Perform(_undoStack, _redoStack, unit => unit.Undo());
    }

    /// <inheritdoc/>
    public void Redo()
    {
        Perform(_redoStack, _undoStack, unit => unit.Redo());
    }

    /// <inheritdoc/>
    public void Clear()
    {
        _undoStack.Clear();
        _redoStack.Clear();
        NotifyStateChanged();
    }

    private void Perform(List<IUndoUnit> source, List<IUndoUnit> target, Action<IUndoUnit> action)
    {
        if (source.Count == 0)
        {
            return;
        }
        // The top unit is removed before the action; if the action throws, the exception
        // propagates and the unit is in neither list.
        var unit = source[^1];
        source.RemoveAt(source.Count - 1);
        _isPerforming = true;
        try
        {
            action(unit);
        }
        finally
        {
            _isPerforming = false;
        }
        // After Undo, the same unit sits on the redo list, so Redo reapplies exactly that edit.
        target.Add(unit);
        NotifyStateChanged();
    }

    private void OnTrackedCollectionChanged<T>(IList<T> collection, NotifyCollectionChangedEventArgs e, string? description)
    {
        if (_isPerforming)
        {
            return;
        }
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewItems is { Count: > 0 }:
                {
                    // Example: adding [x, y] at index 3 records undo as removing two items at 3,
                    // and redo as inserting x at 3 and y at 4.
                    var items = e.NewItems.Cast<T>().ToList();
                    var index = e.NewStartingIndex;
                    Push(new DelegateUndoUnit(
                        () => RemoveRange(collection, index, items.Count),
                        () => InsertRange(collection, index, items),
                        description));
                    break;
                }
            case NotifyCollectionChangedAction.Remove when e.OldItems is { Count: > 0 }:
                {
                    // Undo reinserts the removed items at their old index; redo removes them
                    // again.
                    var items = e.OldItems.Cast<T>().ToList();
                    var index = e.OldStartingIndex;
                    Push(new DelegateUndoUnit(
                        () => InsertRange(collection, index, items),
                        () => RemoveRange(collection, index, items.Count),
                        description));
                    break;
                }
            // Only the first old and new item are recorded, at NewStartingIndex.
            case NotifyCollectionChangedAction.Replace when e.NewItems is { Count: > 0 } && e.OldItems is { Count: > 0 }:
                {
                    var oldItem = e.OldItems.Cast<T>().First();
                    var newItem = e.NewItems.Cast<T>().First();
                    var index = e.NewStartingIndex;
                    Push(new DelegateUndoUnit(
                        () => collection[index] = oldItem,
                        () => collection[index] = newItem,
                        description));
                    break;
                }
            case NotifyCollectionChangedAction.Move when e.NewItems is { Count: > 0 }:
                {
                    // Example: a move from 1 to 4 redoes by taking the item at 1 and inserting it
                    // at 4, and undoes by taking the item at 4 back to 1.
                    var from = e.OldStartingIndex;
                    var to = e.NewStartingIndex;
                    Push(new DelegateUndoUnit(
                        () => MoveItem(collection, to, from),
                        () => MoveItem(collection, from, to),
                        description));
                    break;
                }
            // A reset carries no old items, so both histories are cleared.
            case NotifyCollectionChangedAction.Reset:
                Clear();
                break;
        }
    }

    private static void InsertRange<T>(IList<T> collection, int index, List<T> items)
    {
        for (var i = 0; i < items.Count; i++)
        {
            collection.Insert(index + i, items[i]);
        }
    }

    private static void RemoveRange<T>(IList<T> collection, int index, int count)
    {
        for (var i = 0; i < count; i++)
        {
            // Removing at the same index repeatedly works because each removal shifts the next
            // item down into it.
            collection.RemoveAt(index);
        }
    }

    private static void MoveItem<T>(IList<T> collection, int from, int to)
    {
        var item = collection[from];
        collection.RemoveAt(from);
        collection.Insert(to, item);
    }

    private void TrimToLimit()
    {
        while (_undoStack.Count > _limit)
        {
            // The oldest unit is at index 0.
            _undoStack.RemoveAt(0);
        }
    }

    private void NotifyStateChanged()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUndo)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanRedo)));
        _undoCommand.NotifyCanExecuteChanged();
        _redoCommand.NotifyCanExecuteChanged();
    }

    private void CompleteBatch(BatchScope batch)
    {
        _batch = batch.Parent;
        // An empty batch records nothing and leaves the redo list as it was.
        if (batch.Units.Count == 0)
        {
            return;
        }
        // The composite keeps the batch's own list of units.
        var unit = new CompositeUndoUnit(batch.Units, batch.Description);
        if (_batch is not null)
        {
            _batch.Units.Add(unit);
            return;
        }
        _undoStack.Add(unit);
        _redoStack.Clear();
        TrimToLimit();
        NotifyStateChanged();
    }

    private sealed class DelegateDisposable : IDisposable
    {
        private Action? _dispose;
        public DelegateDisposable(Action dispose) => _dispose = dispose;
        public void Dispose()
        {
            // Nulling the action makes a second Dispose do nothing.
            _dispose?.Invoke();
            _dispose = null;
        }
    }

    private sealed class BatchScope : IDisposable
    {
        private readonly UndoService _owner;
        private bool _disposed;

        public BatchScope(UndoService owner, BatchScope? parent, string? description)
        {
            _owner = owner;
            Parent = parent;
            Description = description;
        }

        public BatchScope? Parent { get; }
        public string? Description { get; }
        public List<IUndoUnit> Units { get; } = new();

        public void Dispose()
        {
            // Repeated Dispose calls complete the batch only once.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _owner.CompleteBatch(this);
        }
    }

    private sealed class CompositeUndoUnit : IUndoUnit
    {
        private readonly List<IUndoUnit> _units;

        public CompositeUndoUnit(List<IUndoUnit> units, string? description)
        {
            _units = units;
            Description = description;
        }

        public string? Description { get; }

        public void Undo()
        {
            // Undo walks the units backwards and Redo walks them forwards, so with units A then B,
            // undo reverts B before A.
            for (var i = _units.Count - 1; i >= 0; i--)
            {
                _units[i].Undo();
            }
        }

        public void Redo()
        {
            foreach (var unit in _units)
            {
                unit.Redo();
            }
        }
    }
}

/*
 * Tracks which public read/write properties of a change-notifying object differ from a snapshot.
 * The constructor picks the non-indexed properties that have a public getter and setter, snapshots
 * their values, then subscribes to PropertyChanged. Each notification compares the property's
 * current value with its snapshot through object.Equals and adds or removes the name in the
 * changed set. AcceptChanges retakes the snapshot, while RevertChanges writes snapshot values back
 * and recomputes. The tracker raises its own PropertyChanged for IsDirty and ChangedProperties,
 * and it takes no locks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// INotifyPropertyChanged 객체의 공개 읽기/쓰기 속성 변경을 가로채 변경 여부를 집계한다.
/// 시작 시점의 스냅샷과 비교해 변경된 속성을 <see cref="ChangedProperties"/>로 노출하고,
/// <see cref="AcceptChanges"/> / <see cref="RevertChanges"/>로 승인·복원한다.
/// </summary>
public sealed class ChangeTracker : INotifyPropertyChanged, IDisposable
{
    private readonly INotifyPropertyChanged _target;
    private readonly Dictionary<string, PropertyInfo> _properties;
    private readonly Dictionary<string, object?> _snapshot = new();
    private readonly HashSet<string> _changed = new();
    private bool _disposed;

    private ChangeTracker(INotifyPropertyChanged target)
    {
        _target = target;
        // Indexers are excluded because GetValue and SetValue are called without index arguments.
        _properties = target.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(p => p.CanRead && p.CanWrite
                        && (p.GetMethod?.IsPublic ?? false)
                        && (p.SetMethod?.IsPublic ?? false)
                        && p.GetIndexParameters().Length == 0)
            .ToDictionary(p => p.Name, p => p);
        // The snapshot is taken before subscribing, so every tracked name already has a baseline
        // when the first notification indexes _snapshot[name].
        TakeSnapshot();
        target.PropertyChanged += OnTargetPropertyChanged;
    }

    /// <summary>대상 객체에 대한 변경 추적기를 생성한다.</summary>
    public static ChangeTracker Attach(INotifyPropertyChanged target)
    {
        // The constructor is private, so Attach is the only way in, and null is rejected here.
        if (target == null) throw new System.ArgumentNullException(nameof(target));
        return new ChangeTracker(target);
    }

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>스냅샷 이후 변경된 속성이 하나라도 있는지.</summary>
    public bool IsDirty => _changed.Count > 0;

    /// <summary>스냅샷에서 변경된 속성 이름 목록.</summary>
    public IReadOnlyCollection<string> ChangedProperties => _changed.ToArray();

    /// <summary>현재 상태를 승인해 변경 집계를 초기화한다.</summary>
    public void AcceptChanges()
    {
        // TakeSnapshot also clears _changed, so both notifications fire even when nothing was
        // dirty.
        TakeSnapshot();
        NotifyDirty();
    }

    /// <summary>스냅샷의 값으로 원복해 변경 집계를 초기화한다.</summary>
    public void RevertChanges()
    {
        // Iterates a copy, because SetValue can raise PropertyChanged synchronously, which
        // re-enters OnTargetPropertyChanged and edits _changed. RecomputeAll then rebuilds the set
        // from the actual values instead of relying on those per-property updates.
        foreach (var name in _changed.ToArray())
        {
            if (_properties.TryGetValue(name, out var property))
                property.SetValue(_target, _snapshot[name]);
        }
        RecomputeAll();
    }

    /// <summary>이벤트 구독을 해제한다.</summary>
    public void Dispose()
    {
        // A second Dispose does nothing. After disposal, Accept and Revert still work against the
        // target, but target changes are no longer tracked.
        if (_disposed) return;
        _disposed = true;
        _target.PropertyChanged -= OnTargetPropertyChanged;
    }

    private void OnTargetPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var name = e.PropertyName;
        // By INotifyPropertyChanged convention, a null or empty name means all properties may have
        // changed, so everything is rechecked.
        if (string.IsNullOrEmpty(name))
        {
            RecomputeAll();
            return;
        }
        // Notifications for untracked properties, such as read-only ones, are ignored.
        if (!_properties.TryGetValue(name, out var property)) return;

        var wasDirty = IsDirty;
        var current = property.GetValue(_target);
        // HashSet Add and Remove report whether the set actually changed. For example, if a name
        // is already marked and its value still differs, Add returns false and no
        // ChangedProperties notification follows.
        var setChanged = object.Equals(current, _snapshot[name])
            ? _changed.Remove(name)
            : _changed.Add(name);

        // ChangedProperties is announced whenever the set changes, IsDirty only when it flips.
        if (wasDirty != IsDirty)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDirty)));
        if (setChanged)
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChangedProperties)));
    }

    private void TakeSnapshot()
    {
        _snapshot.Clear();
        _changed.Clear();
        foreach (var pair in _properties)
            _snapshot[pair.Key] = pair.Value.GetValue(_target);
    }

    private void RecomputeAll()
    {
        _changed.Clear();
        foreach (var pair in _properties)
        {
            // object.Equals compares boxed values and Equals overrides by value, but other
            // reference types by reference, so mutating the same collection instance is not seen
            // as a change.
            if (!object.Equals(pair.Value.GetValue(_target), _snapshot[pair.Key]))
                _changed.Add(pair.Key);
        }
        NotifyDirty();
    }

    private void NotifyDirty()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDirty)));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ChangedProperties)));
    }
}

using System.Collections.Generic;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 한 범위(<see cref="StateScope"/>)의 키별 뷰 상태.
/// </summary>
public sealed class ViewStateDictionary
{
    private readonly Dictionary<string, ViewStateEntry> _entries = new(StringComparer.Ordinal);

    /// <summary>
    /// 키의 항목을 돌려주며, 없으면 초기 값으로 만듭니다.
    /// </summary>
    /// <param name="key">
    /// 상태 키.
    /// </param>
    /// <param name="initialValue">
    /// 새 항목의 초기 값.
    /// </param>
    /// <param name="persist">
    /// 새 항목의 값을 앱의 <see cref="ISettingStore"/>에 보관할지 여부.
    /// </param>
    /// <param name="existed">
    /// 항목이 이미 있었는지 여부.
    /// </param>
    public ViewStateEntry GetOrAddEntry(string key, object? initialValue, bool persist, out bool existed)
    {
        ArgumentNullException.ThrowIfNull(key);

        existed = _entries.TryGetValue(key, out var entry);
        if (entry is null)
        {
            entry = new ViewStateEntry(key, initialValue, persist);
            _entries.Add(key, entry);
        }

        return entry;
    }
}

/// <summary>
/// 키 하나의 뷰 상태.
/// </summary>
public sealed class ViewStateEntry
{
    internal ViewStateEntry(string key, object? initialValue, bool persist)
    {
        var store = persist ? ContainerProvider.Resolve<ISettingStore>() : null;
        var storageKey = $"ViewState.{key}";

        // A stored value replaces the initial one; a missing one reads as null.
        State = new State<object>((store?.GetValue<object?>(storageKey) ?? initialValue)!);
        if (store is not null)
        {
            State.OnChanged((_, value) => store.SetValue(storageKey, value));
        }
    }

    /// <summary>
    /// 상태 셀.
    /// </summary>
    public State<object> State { get; }
}

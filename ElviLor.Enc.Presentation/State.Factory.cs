/*
 * Builds state objects without an owning container. States made here get a name but no owner, so
 * owner notifications, Broadcast and Validate do nothing for them. Their own PropertyChanged
 * events and Rx observers still fire. Nothing is registered for disposal, so the caller must
 * dispose what it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

public static class State
{
    public static State<T> Create<T>(T initialValue = default!,
        string? name = null,
        Action<State<T>>? configure = null,
        IEqualityComparer<T>? comparer = null,
        Dispatcher? dispatcher = null)
    {
        var state = new State<T>(initialValue, dispatcher, comparer);
        // SetName only stores the name. Unlike Attach, it leaves the owner null.
        state.SetName(name);
        configure?.Invoke(state);

        return state;
    }

    /// <summary>
    /// The handle wraps the configured state, so its updater and stream act on that same instance.
    /// </summary>
    public static StateHandle<T> CreateHandle<T>(T initialValue = default!,
        string? name = null,
        Action<State<T>>? configure = null)
        => new(Create(initialValue, name, configure));

    public static Computed<T> Computed<T>(
        Func<T> compute,
        params IObservableState[] dependencies)
        => new(compute, dependencies);

    public static Computed<T> Computed<T>(
        string name,
        Func<T> compute,
        params IObservableState[] dependencies)
    {
        var computed = new Computed<T>(compute, dependencies);
        computed.SetName(name);
        return computed;
    }

    public static Effect Effect(
        Func<Action?> body,
        params IObservableState[] dependencies)
        => new(body, dependencies);

    public static Effect Effect(Action body, params IObservableState[] dependencies)
        => new(body, dependencies);

    /// <summary>
    /// autoRun goes straight to the constructor. The owner-attached hook instead passes false and
    /// refreshes only after attaching.
    /// </summary>
    public static AsyncState<T> Async<T>(
        Func<CancellationToken, Task<T>> factory,
        T initialValue = default!,
        bool autoRun = true,
        params IObservableState[] dependencies)
        => new(factory, initialValue, dependencies, autoRun);

    /// <summary>
    /// 관찰 가능한 객체를 상태로 구독합니다. 최근 값이 UI/소비자 상태가 되고 완료·예외 시 스트림이 정리됩니다.
    /// </summary>
    /// <typeparam name="T">
    /// 값 타입.
    /// </typeparam>
    /// <param name="source">
    /// 값을 외부로 전달 하는 객체.
    /// </param>
    /// <param name="initialValue">
    /// 초기 값.
    /// </param>
    /// <param name="token">
    /// 소멸 토큰.
    /// </param>
    public static State<T> From<T>(IObservable<T> source, T initialValue = default!, CancellationToken token = default)
        => source.ToState(initialValue, token: token);
}

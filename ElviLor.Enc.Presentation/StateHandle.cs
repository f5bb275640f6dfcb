/*
 * Exposes one State<T> as its current value, its Update reducer wrapped as a StateUpdater, and its
 * change stream. It can be deconstructed into those parts.
 */
using System;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 소유된 상태 객체 <c>State&lt;TValue&gt;</c>의 빠른 접근 방식의 하나.
/// </summary>
/// <typeparam name="T">
/// 제너릭 타입.
/// </typeparam>
public readonly struct StateHandle<T>
{
    public StateHandle(State<T> state)
    {
        ArgumentNullException.ThrowIfNull(state);
        State = state;
        Update = new StateUpdater<T>(state.Update);
        // Observed is captured once, but each subscription still adds a new observer to the state.
        Observed = state.Observed;
    }

    public State<T> State { get; }

    public StateUpdater<T> Update { get; }

    public IObservable<T> Observed { get; }

    /// <summary>
    /// Reads go through State.Value, so dependency tracking records them.
    /// </summary>
    public T Value => State.Value;

    public void Deconstruct(
        out State<T> state,
        out StateUpdater<T> update,
        out IObservable<T> observed)
    {
        state = this.State;
        update = Update;
        observed = Observed;
    }

    public void Deconstruct(
        out State<T> state,
        out StateUpdater<T> update)
    {
        state = this.State;
        update = Update;
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Observable value with UI-thread notification. Writes go through Update, which compares under
/// _sync, commits, then notifies observers, the owner, undo and broadcast outside the lock.
/// </summary>
public class State<T> : INotifyPropertyChanged, INotifyPropertyChanging, IObservableState, IStateFlush, IDisposable
{
    // ── static ────────────────────────────────────────────────
    private static readonly PropertyChangedEventArgs ValueChangedArgs = new("Value");
    /// <summary>
    /// Shared event args are reused on every raise so the common "Value" notification allocates
    /// nothing.
    /// </summary>
    private static readonly PropertyChangingEventArgs ValueChangingArgs = new("Value");

    public State(
        T initialValue = default,
        Dispatcher? dispatcher = null,
        IEqualityComparer<T>? comparer = null)
        : this(initialValue, dispatcher is null ? null : new DispatcherService(dispatcher), comparer) { }

    // ── fields ────────────────────────────────────────────────
    private readonly object _sync = new();
    private readonly object _observerGate = new();
    /// <summary>
    /// Values committed while observers exist wait here until Drain delivers them in commit order.
    /// </summary>
    private readonly ConcurrentQueue<T> _pending = new();
    /// <summary>
    /// Copy-on-write array: readers iterate a snapshot without locking, and subscribe or remove
    /// swap in a new array under _observerGate.
    /// </summary>
    private IObserver<T>[] _observers = Array.Empty<IObserver<T>>();
    private IEqualityComparer<T> _comparer;
    private T _value;
    /// <summary>
    /// 1 while a thread is draining _pending; only one thread delivers at a time so observers never
    /// see overlapping OnNext calls.
    /// </summary>
    private int _draining;
    /// <summary>
    /// 1 while a RaiseThrottled call is queued on the dispatcher, so repeated changes queue at most
    /// one.
    /// </summary>
    private int _notifyScheduled;
    private TimeSpan _throttle;
    /// <summary>
    /// Environment.TickCount64 of the last throttled raise; starts at 0, so the first throttled
    /// raise is never delayed.
    /// </summary>
    private long _lastRaiseTick;
    private bool _disposed;

    private IStateOwner? _owner;
    private List<string>? _alsoNotify;
    private List<Func<IRelayCommand?>>? _commands;
    private bool _broadcast;
    private bool _validate;
    private IUndoService? _undo;
    private string? _undoDescription;
    private Action<T, T>? _changing;
    private Action<T, T>? _changed;

    private readonly Dispatcher _createdOn;
    private IDispatcherService? _dispatch;
    /// <summary>
    /// 1 while a trailing delayed raise is pending, so a throttle window schedules only one.
    /// </summary>
    private int _trailingScheduled;

    /// <summary>
    /// 생성자.
    /// </summary>
    /// <param name="initialValue">
    /// 초기 값
    /// </param>
    /// <param name="dispatch">
    /// 디스페쳐
    /// </param>
    /// <param name="comparer">
    /// 비교 엔진
    /// </param>
    public State(
        T initialValue,
        IDispatcherService? dispatch,
        IEqualityComparer<T>? comparer = null)
    {
        _value = initialValue;
        _comparer = comparer ?? EqualityComparer<T>.Default;
        _dispatch = dispatch;
        // Captured as a fallback for Dispatch when none is given and none resolves; the thread
        // that constructs the state decides it.
        _createdOn = Dispatcher.CurrentDispatcher;
    }


    // ── PropertyChanged ──────────────────────────────────────
    /// <summary>
    /// PropertyChanged 이벤트.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// PropertyChanging 이벤트.
    /// </summary>
    public event PropertyChangingEventHandler? PropertyChanging;

    // ── Name ────────────────────────────────────────────────
    /// <summary>
    /// 이름 - 읽기 전용임.
    /// </summary>
    public string? Name { get; private set; }

    /// <summary>
    /// 디스패처.
    /// </summary>
    public IDispatcherService Dispatch
        => _dispatch ??= ResolveDispatch(_createdOn);

    /// <summary>
    /// Order: a registered IDispatcherService, then the application dispatcher, then the fallback.
    /// </summary>
    internal static IDispatcherService ResolveDispatch(Dispatcher fallback)
    {
        if (ContainerProvider.Resolve<IDispatcherService>() is { } resolved)
        {
            return resolved;
        }

        return new DispatcherService(System.Windows.Application.Current?.Dispatcher ?? fallback);
    }

    /// <summary>
    /// 비교 엔진 — WithComparer 로 바뀐 것을 파생 상태도 씁니다.
    /// </summary>
    private protected IEqualityComparer<T> Comparer => _comparer;

    /// <summary>
    /// 읽기 전용 여부.
    /// </summary>
    public virtual bool IsReadOnly => false;

    /// <summary>
    /// 값.
    /// </summary>
    public T Value
    {
        get
        {
            // Reading Value records this state as a dependency of whatever is being tracked; Peek
            // skips this.
            DependencyTracker.Track(this);
            return ReadCore();
        }
        set => Set(value);
    }

    /// <summary>
    /// 피크 값.
    /// 의존성 추적 없음.
    /// </summary>
    public T Peek => ReadCore();

    /// <summary>
    /// 변경 이벤트를 발생시키는 Rx 구독 확인자.
    /// </summary>
    public IObservable<T> Observed => Observable.Create<T>((IObserver<T> observer) =>
    {
        // Same gate as Dispose, so a subscriber either joins before disposal or gets OnCompleted
        // at once, never both or neither.
        lock (_observerGate)
        {
            if (_disposed)
            {
                observer.OnCompleted();
                return Disposable.Empty;
            }
            // Builds a new array instead of mutating, so a Drain already iterating the old
            // snapshot is unaffected.
            var next = new IObserver<T>[_observers.Length + 1];
            Array.Copy(_observers, next, _observers.Length);
            next[^1] = observer;
            _observers = next;
        }

        // Disposing the handle removes only this observer instance.
        return Disposable.Create(() => RemoveObserver(observer));
    });

    /// <summary>
    /// 관찰.
    /// </summary>
    /// <param name="emitCurrent">
    /// 값을 결과에 포함시킴.
    /// </param>
    public IObservable<T> Observe(bool emitCurrent = true)
        => emitCurrent
            ? Observable.Defer(() => Observed.StartWith(ReadCore()))
            : Observed;

    /// <summary>
    /// 값 갱신.
    /// 읽기 전용인 경우 예외 발생.
    /// </summary>
    public T Update(Func<T, T> reducer)
    {
        ArgumentNullException.ThrowIfNull(reducer);

        // Derived subclasses report IsReadOnly; Set and Value's setter also go through Update, so
        // they throw too.
        if (IsReadOnly)
        {
            throw new InvalidOperationException($"[State] '{Name ?? typeof(T).Name}'은(는) 파생 상태라 직접 갱신할 수 없습니다.");
        }

        return UpdateCore(reducer);
    }

    /// <summary>
    /// 설정.
    /// </summary>
    /// <param name="value">
    /// 값
    /// </param>
    public T Set(T value)
        => Update(_ => value);

    // ── 선언형 추가 기능 ──────────────────────────────────────

    /// <summary>
    /// 이 상태가 변경됐을 때 같이 알려줄 프로퍼티 이름.
    /// </summary>
    public State<T> Notifies(params string[] propertyNames)
    {
        ArgumentNullException.ThrowIfNull(propertyNames);
        (_alsoNotify ??= []).AddRange(propertyNames);
        return this;
    }

    /// <summary>
    /// 이 상태가 변경됐을 때 함께 재평가할 명령.
    /// </summary>
    public State<T> NotifiesCommand(Func<IRelayCommand?> command)
    {
        ArgumentNullException.ThrowIfNull(command);
        (_commands ??= []).Add(command);
        return this;
    }

    /// <summary>
    /// 변경 예정(이전·이후 값) — 커밋 전, 반환값 버림.
    /// </summary>
    public State<T> OnChanging(Action<T, T> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        _changing += handler;
        return this;
    }

    /// <summary>
    /// 변경 확정(이전·이후 값) — 커밋 후 통지 전, 반환값 버림.
    /// </summary>
    public State<T> OnChanged(Action<T, T> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        _changed += handler;
        return this;
    }

    /// <summary>
    /// 변경을 전역 메시지로도 알립니다.
    /// </summary>
    public State<T> Broadcast()
    {
        _broadcast = true;
        return this;
    }

    /// <summary>
    /// 변경 시 컨테이너의 유효성 검증을 호출합니다.
    /// </summary>
    public State<T> Validate()
    {
        _validate = true;
        return this;
    }

    /// <summary>
    /// 변경마다 이전 값으로 되돌리는 Undo를 등록합니다.
    /// </summary>
    public State<T> TrackUndo(IUndoService undo, string? description = null)
    {
        ArgumentNullException.ThrowIfNull(undo);
        _undo = undo;
        _undoDescription = description;
        return this;
    }

    /// <summary>
    /// 통지 간격.
    /// </summary>
    /// <param name="interval">
    /// 시간.
    /// </param>
    public State<T> WithThrottle(TimeSpan interval)
    {
        // Negative intervals clamp to zero, meaning no throttle.
        _throttle = interval < TimeSpan.Zero ? TimeSpan.Zero : interval;
        return this;
    }

    /// <summary>
    /// 비교 엔진 변경.
    /// </summary>
    /// <param name="comparer">
    /// 비교 엔진.
    /// </param>
    public State<T> WithComparer(IEqualityComparer<T> comparer)
    {
        ArgumentNullException.ThrowIfNull(comparer);

        // Under _sync so a comparer swap never interleaves with a compare in UpdateCore.
        lock (_sync)
        {
            _comparer = comparer;
        }

        return this;
    }

    /// <summary>
    /// 변경 알림을 구독하고 구독 해제 핸들을 반환합니다.
    /// Observed 확장 메서드 사용을 권장합니다.
    /// </summary>
    /// <param name="onChanged">
    /// 변경 시 실행할 동작.
    /// </param>
    public IDisposable SubscribeChanged(Action onChanged)
    {
        ArgumentNullException.ThrowIfNull(onChanged);
        // Empty error and completion handlers keep disposal's OnCompleted from reaching the
        // caller.
        return Observed.Subscribe(_ => onChanged(), _ => { }, () => { });
    }

    /// <summary>
    /// 문자열 표현 확인.
    /// </summary>
    public override string ToString() => $"{Name ?? "State"}<{typeof(T).Name}> = {ReadCore()}";

    // ── IDisposable ─────────────────────
    /// <summary>
    /// 소멸 - 알림 구독자에 완료 통지 및 자원 해제.
    /// GC.SuppressFinalize 호출됨.
    /// </summary>
    public void Dispose()
    {
        // Only observers are completed; later Set calls still commit and raise PropertyChanged,
        // but Enqueue skips since the observer list is empty.
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        IObserver<T>[] observers;

        lock (_observerGate)
        {
            // Repeated Dispose is a no-op.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            observers = _observers;
            _observers = Array.Empty<IObserver<T>>();
        }

        // Completed outside the lock so an observer reacting to completion cannot deadlock on
        // _observerGate; one throwing observer does not stop the rest.
        foreach (var observer in observers)
        {
            try
            {
                observer.OnCompleted();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError($"[State] {Name} 구독 완료 처리 실패: {ex}");
            }
        }
    }

    // ── core ─────────────────────────────────────────────
    internal void Attach(IStateOwner? owner, string? name)
    {
        _owner = owner;
        Name = name;
    }

    internal void SetName(string? name)
    {
        Name = name;
    }

    /// <summary>
    /// 코어 읽기.
    /// </summary>
    protected virtual T ReadCore()
    {
        lock (_sync)
        {
            return _value;
        }
    }

    /// <summary>
    /// 프로퍼티 변경.
    /// </summary>
    /// <param name="propertyName">
    /// 프로퍼티 명.
    /// </param>
    protected void RaiseProperty(string propertyName)
    {
        // Raised inline on the UI thread, otherwise posted, so bindings always see events on the
        // dispatcher thread.
        if (Dispatch.CheckAccess())
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return;
        }

        Dispatch.InvokeAsync(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }

    /// <summary>
    /// 코어 값 갱신.
    /// 동일성 비교 후 다르면 변경 이벤트를 핸들러에 전파.
    /// </summary>
    /// <param name="reducer">
    /// 이전 값으로 새 값을 만드는 함수.
    /// </param>
    protected virtual T UpdateCore(Func<T, T> reducer)
    {
        T oldValue;
        T newValue;
        bool queued;

        lock (_sync)
        {
            oldValue = _value;
            // The reducer runs inside _sync; it must not touch this state's blocking members from
            // another thread or it will wait on the lock.
            newValue = reducer(oldValue);

            // Equal results short-circuit: no handlers, queue, undo or notification run.
            if (_comparer.Equals(oldValue, newValue))
            {
                return oldValue;
            }

            // OnChanging handlers run inside the lock before commit; a throw here leaves the old
            // value in place.
            _changing?.Invoke(oldValue, newValue);
            _value = newValue;
            // 값 커밋과 함께 예약한다.
            queued = Enqueue(newValue);
        }

        // Side effects run outside the lock so handlers may read or write this state again without
        // deadlock.
        AfterChange(oldValue, newValue, queued);
        return newValue;
    }

    /// <summary>
    /// 외부 변경 전파.
    /// </summary>
    /// <param name="oldValue">
    /// 기존 값.
    /// </param>
    /// <param name="newValue">
    /// 새로운 값.
    /// </param>
    protected void PublishExternal(T oldValue, T newValue)
    {
        // For subclasses whose value changed by outside means; it skips the lock and OnChanging,
        // and only runs the post-commit path.
        if (_comparer.Equals(oldValue, newValue))
        {
            return;
        }

        AfterChange(oldValue, newValue, Enqueue(newValue));
    }

    /// <summary>
    /// 구독자 통지 버퍼 추가.
    /// </summary>
    /// <param name="value">
    /// 통지할 값.
    /// </param>
    private bool Enqueue(T value)
    {
        // 구독자가 없으면 예약 자체를 생략한다.
        if (_observers.Length == 0)
        {
            return false;
        }

        _pending.Enqueue(value);
        return true;
    }

    /// <summary>
    /// 변경 이후 상태 전파.
    /// </summary>
    /// <param name="oldValue">
    /// 기존 값.
    /// </param>
    /// <param name="newValue">
    /// 새로운 값.
    /// </param>
    /// <param name="queued">
    /// 신규 값 예약 여부.
    /// </param>
    private void AfterChange(T oldValue, T newValue, bool queued)
    {
        // OnChanged runs before observers, undo, broadcast and UI notification.
        _changed?.Invoke(oldValue, newValue);

        if (queued)
        {
            Drain();
        }

        // TrackUndo 설정 시 값이 바뀔 때마다 이전 값으로 되돌리는 Undo를 자동 등록합니다.
        if (_undo is { IsPerforming: false } undo)
        {
            // Skipped while the undo service is performing, so applying an undo through Set does
            // not record a new entry.
            undo.PushProperty(v => Set(v), oldValue, newValue, _undoDescription ?? Name);
        }

        // Broadcast() 설정 시 같은 owner 형제에게 값 변경을 알립니다.
        if (_broadcast && _owner is not null && Name is not null)
        {
            _owner.BroadcastStateChanged(oldValue, newValue, Name);
        }

        // Runs last, after all synchronous side effects of this change.
        ScheduleNotify();
    }

    private void Drain()
    {
        // Loops because a value enqueued by another thread just after this thread released the
        // flag would otherwise sit undelivered until the next change.
        while (Interlocked.CompareExchange(ref _draining, 1, 0) == 0)
        {
            try
            {
                while (_pending.TryDequeue(out var value))
                {
                    // Reads the current snapshot for each value; observers added mid-drain receive
                    // later values.
                    foreach (var observer in _observers)
                    {
                        try
                        {
                            observer.OnNext(value);
                        }
                        catch (Exception ex)
                        {
                            // A throwing observer is logged and skipped so the rest still receive
                            // the value.
                            System.Diagnostics.Trace.TraceError($"[State] {Name} 구독자 예외: {ex}");
                        }
                    }
                }
            }
            finally
            {
                Volatile.Write(ref _draining, 0);
            }

            // Rechecked after releasing the flag; if items arrived, this thread tries to take the
            // flag again, and if another thread holds it, that thread delivers them.
            if (_pending.IsEmpty)
            {
                break;
            }
        }
    }

    private void RemoveObserver(IObserver<T> observer)
    {
        lock (_observerGate)
        {
            // Only the first matching instance is removed; the same observer subscribed twice
            // needs two disposals.
            var index = Array.IndexOf(_observers, observer);
            if (index < 0)
            {
                return;
            }

            var next = new IObserver<T>[_observers.Length - 1];
            Array.Copy(_observers, 0, next, 0, index);
            Array.Copy(_observers, index + 1, next, index, _observers.Length - index - 1);
            _observers = next;
        }
    }

    private void ScheduleNotify()
    {
        // StateBatch 안에서는 지연시키지 않고 배치에 묶어 한 번만 통지합니다.
        if (StateBatch.TryEnqueue(this))
        {
            return;
        }

        // Fast path: no throttle and already on the UI thread raises synchronously.
        if (_throttle == TimeSpan.Zero && Dispatch.CheckAccess())
        {
            RaiseNotifications();
            return;
        }

        // Off-thread or throttled: several changes before the dispatcher runs collapse into one
        // queued raise.
        if (Interlocked.Exchange(ref _notifyScheduled, 1) == 0)
        {
            Dispatch.InvokeAsync(RaiseThrottled);
        }
    }

    /// <summary>
    /// Batch flushes bypass throttling when already on the UI thread.
    /// </summary>
    void IStateFlush.Flush() => FlushCore();

    /// <summary>
    /// 보관된 상태를 통지합니다. UI 스레드가 아니면 디스패처로 예약합니다.
    /// </summary>
    protected virtual void FlushCore()
    {
        if (Dispatch.CheckAccess())
        {
            RaiseNotifications();
            return;
        }


        if (Interlocked.Exchange(ref _notifyScheduled, 1) == 0)
        {
            Dispatch.InvokeAsync(RaiseThrottled);
        }
    }

    private void RaiseThrottled()
    {
        if (_throttle > TimeSpan.Zero)
        {
            var now = Environment.TickCount64;
            // Milliseconds left in the window, e.g. a 300 ms throttle with the last raise 120 ms
            // ago leaves 180 ms.
            var remaining = (long)_throttle.TotalMilliseconds - (now - _lastRaiseTick);

            if (remaining > 0)
            {
                // _notifyScheduled stays 1 while waiting, so further changes in the window do not
                // queue more raises.
                if (Interlocked.Exchange(ref _trailingScheduled, 1) == 0)
                {
                    ScheduleTrailing(remaining);
                }

                return;
            }

            // Recorded before raising so handlers that cause new changes measure from this raise.
            _lastRaiseTick = now;
        }

        // Cleared before raising so a change made by a handler can schedule the next raise.
        Volatile.Write(ref _notifyScheduled, 0);
        RaiseNotifications();
    }

    /// <summary>
    /// async void: the delay runs off the UI thread, then the raise is re-posted to the dispatcher,
    /// where the window is checked again.
    /// </summary>
    private async void ScheduleTrailing(long delayMilliseconds)
    {
        try
        {
            // Delay is cast to int milliseconds; the remaining time is at most the throttle
            // interval.
            await Task.Delay((int)delayMilliseconds).ConfigureAwait(false);
        }
        finally
        {
            Volatile.Write(ref _trailingScheduled, 0);
        }

        Dispatch.InvokeAsync(RaiseThrottled);
    }

    private void RaiseNotifications()
    {
        // PropertyChanging is raised right before PropertyChanged at notification time, not before
        // the commit, so listeners already read the new value.
        PropertyChanging?.Invoke(this, ValueChangingArgs);
        PropertyChanged?.Invoke(this, ValueChangedArgs);

        // Commands are re-evaluated with or without an owner.
        if (_commands is not null)
        {
            foreach (var getter in _commands)
            {
                // Getters are called each time, so a command created after registration is still
                // found; null results are skipped.
                getter()?.NotifyCanExecuteChanged();
            }
        }

        if (_owner is null)
        {
            return;
        }

        if (Name is not null)
        {
            // The owner re-raises under the state's name so bindings to the container's property
            // refresh.
            _owner.RaiseStatePropertyChanging(Name);
            _owner.RaiseStatePropertyChanged(Name);

            // 등록된 유효성 규칙으로 바뀐 값을 검증합니다(한 곳에서).
            if (_validate)
            {
                _owner.ValidateStateProperty(ReadCore(), Name);
            }
        }

        if (_alsoNotify is not null)
        {
            foreach (var propertyName in _alsoNotify)
            {
                _owner.RaiseStatePropertyChanged(propertyName);
            }
        }
    }
}

/// <summary>
/// Per-thread batching: changes inside Run or a Begin scope defer UI notification until the
/// outermost scope ends.
/// </summary>
public static class StateBatch
{
    /// <summary>
    /// ThreadStatic: a batch covers only its own thread; changes from other threads notify as
    /// usual.
    /// </summary>
    [ThreadStatic]
    private static Scope? current;

    public static bool IsActive => current is not null;

    /// <summary>
    /// Scopes must be disposed in reverse order of Begin, since Dispose restores current to the
    /// parent.
    /// </summary>
    public static IDisposable Begin() => current = new Scope(current);

    // 배치 중 같은 상태가 여러 번 바뀌면 한 번의 변경 통지로 합쳐 InvokeAsync/전파 비용을 줄입니다.
    public static void Run(Action action)
    {
        ArgumentNullException.ThrowIfNull(action);

        using var _ = Begin();

        action();
    }

    internal static bool TryEnqueue(IStateFlush target)
    {
        if (current is null)
        {
            return false;
        }

        // 중첩된 배치는 모두 가장 바깥 배치에 묶는다.
        current.Root.Pending.Add(target);
        return true;
    }

    private sealed class Scope : IDisposable
    {
        private readonly Scope? parent;
        private bool disposed;

        public Scope(Scope? parent)
        {
            this.parent = parent;
            Root = parent?.Root ?? this;
            // Nested scopes share the root's list so everything flushes together.
            Pending = parent is null ? [] : parent.Root.Pending;
        }

        public Scope Root { get; }

        public List<IStateFlush> Pending { get; }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            disposed = true;

            // Restored before the flush, so changes made while flushing notify directly instead of
            // re-entering this batch.
            current = parent;

            if (parent is not null)
            {
                // Inner scopes only unwind; the flush belongs to the root.
                return;
            }

            // 여러 번 예약된 같은 상태는 한 번만 통지한다.
            HashSet<IStateFlush> unique = new(ReferenceEqualityComparer.Instance);

            foreach (var target in Pending)
            {
                if (unique.Add(target))
                {
                    target.Flush();
                }
            }

            Pending.Clear();
        }
    }
}

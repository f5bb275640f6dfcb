/*
 * Runs a side-effect body once at construction, and again whenever a state it depends on changes,
 * until it is disposed. Dependencies are either the explicit array or the states DependencyTracker
 * records while the body runs, and subscriptions are resynced after each tracked run. A change on
 * the dispatcher thread runs the body at once, and a change on another thread queues one run.
 * Inside a batch, the effect is handed to StateBatch instead of running, and Flush runs it later.
 * Any Action the body returns is kept and invoked before the next run and on Dispose; failures in
 * the body or the cleanup are traced, not rethrown.
 */
using System.Diagnostics;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 의존 상태가 바뀔 때마다 부수 효과를 실행합니다. 본문이 반환한 정리 함수는 다음 실행 직전과
/// 해제 때 호출됩니다. 생성한 쪽이 소유하며 해제로만 멈추므로, 인스턴스를 보관했다가 해제합니다.
/// </summary>
public sealed class Effect : IStateFlush, IDisposable
{
    private readonly Func<Action?> _body;
    private readonly IObservableState[]? _explicitDependencies;
    /// <summary>
    /// Records the constructing thread's dispatcher, so Dispatch can be resolved lazily when no
    /// dispatcher was passed.
    /// </summary>
    private readonly Dispatcher? _createdOn;
    private readonly object _gate = new();
    private readonly Dictionary<IObservableState, IDisposable> _subscriptions =
        new(ReferenceEqualityComparer.Instance);

    private IDispatcherService? _dispatch;
    private Action? _cleanup;
    private int _runScheduled;
    private int _runCount;
    private bool _disposed;

    public Effect(Func<Action?> body, IObservableState[]? dependencies = null, Dispatcher? dispatcher = null)
    {
        ArgumentNullException.ThrowIfNull(body);
        _body = body;
        _explicitDependencies = dependencies is { Length: > 0 } ? dependencies : null;
        _dispatch = dispatcher is null ? null : new DispatcherService(dispatcher);
        _createdOn = Dispatcher.CurrentDispatcher;

        if (_explicitDependencies is not null)
        {
            foreach (var dependency in _explicitDependencies)
            {
                Subscribe(dependency);
            }
        }
        // The first run happens here, so RunCount is 1 and automatic subscriptions exist as soon
        // as the constructor returns.
        Run();
    }

    public Effect(Action body, IObservableState[]? dependencies = null, Dispatcher? dispatcher = null)
        : this(ToBody(body), dependencies, dispatcher)
    {
    }

    /// <summary>
    /// 본문이 실행된 횟수입니다. 초기 실행이 1회로 계산되는지, 중복 실행이 없는지 테스트에서 확인합니다.
    /// </summary>
    public int RunCount => _runCount;

    /// <summary>
    /// Resolved on first use through State&lt;object&gt;.ResolveDispatch and then cached.
    /// </summary>
    private IDispatcherService Dispatch => _dispatch ?? (_dispatch = State<object>.ResolveDispatch(_createdOn));

    /// <inheritdoc/>
    public void Dispose()
    {
        Action? cleanup;
        lock (_gate)
        {
            // A second Dispose returns here, so the cleanup runs at most once.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            cleanup = _cleanup;
            _cleanup = null;
            foreach (var subscription in _subscriptions.Values)
            {
                subscription.Dispose();
            }
            _subscriptions.Clear();
        }
        // The cleanup is taken out under the lock but invoked only after the lock is released.
        InvokeCleanup(cleanup);
    }

    /// <summary>
    /// IStateFlush entry point; it runs the body with whatever changes the batch has made.
    /// </summary>
    void IStateFlush.Flush() => Run();

    private static Func<Action?> ToBody(Action body)
    {
        ArgumentNullException.ThrowIfNull(body);
        // Adapts a body with no cleanup into one that returns null.
        return () =>
        {
            body();
            return null;
        };
    }

    private void Subscribe(IObservableState dependency)
    {
        if (!_subscriptions.ContainsKey(dependency))
        {
            _subscriptions[dependency] = dependency.SubscribeChanged(OnDependencyChanged);
        }
    }

    private void OnDependencyChanged()
    {
        if (_disposed)
        {
            return;
        }
        // 배치 내부에서는 큐에만 등록하고, 배치 끝에서 실행합니다.
        if (StateBatch.TryEnqueue(this))
        {
            return;
        }
        // On the dispatcher thread the body runs synchronously, inside the change notification.
        if (Dispatch.CheckAccess())
        {
            Run();
        }
        else if (Interlocked.Exchange(ref _runScheduled, 1) == 0)
        {
            Dispatch.InvokeAsync(() =>
            {
                Volatile.Write(ref _runScheduled, 0);
                Run();
            });
        }
    }

    private void Run()
    {
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }
            // The previous cleanup runs before the body, whether or not the body then succeeds.
            InvokeCleanup(_cleanup);
            _cleanup = null;
            _runCount++;
            try
            {
                if (_explicitDependencies is not null)
                {
                    // With explicit dependencies, reads inside the body are not recorded, so
                    // subscriptions stay fixed.
                    _cleanup = DependencyTracker.Untracked(_body);
                }
                else
                {
                    _cleanup = DependencyTracker.Capture(_body, out var dependencies);
                    SyncSubscriptions(dependencies);
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError($"[Effect] 본문 실행 실패: {exception}");
            }
        }
    }

    private void SyncSubscriptions(HashSet<IObservableState> dependencies)
    {
        List<IObservableState>? stale = null;
        foreach (var pair in _subscriptions)
        {
            // Example: subscribed to A and B, with the body now reading B and C; A is disposed, B
            // is kept and C is added.
            if (!dependencies.Contains(pair.Key))
            {
                (stale ??= new List<IObservableState>()).Add(pair.Key);
            }
        }
        if (stale is not null)
        {
            foreach (var dependency in stale)
            {
                _subscriptions[dependency].Dispose();
                _subscriptions.Remove(dependency);
            }
        }
        foreach (var dependency in dependencies)
        {
            Subscribe(dependency);
        }
    }

    private static void InvokeCleanup(Action? cleanup)
    {
        if (cleanup is null)
        {
            return;
        }
        try
        {
            cleanup();
        }
        catch (Exception exception)
        {
            Trace.TraceError($"[Effect] 정리 함수 실패: {exception}");
        }
    }
}

/*
 * Runs an asynchronous factory and publishes its result as the state's value, re-running it when
 * the states it depends on change. Each Refresh bumps a version counter and cancels the previous
 * token. Only the run whose version is still current may publish a value or end the run; older
 * runs finish silently. Dependencies come either from the explicit array or from the reads
 * DependencyTracker records while the factory is called, and subscriptions are kept in step with
 * them. IsRunning, Error and Completion report the run state, with notifications raised when a run
 * starts and when the current run ends.
 */
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Input;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 반응 의존 대상 비동기 식을 다룹니다. 의존이 변경될 때마다 식을 다시 실행하며,
/// 완료 결과와 취소 및 오류 상태를 게시합니다. 갱신이 겹치면
/// 이전 갱신은 취소하고 가장 최근 결과만 반영합니다.
/// </summary>
public sealed class AsyncState<T> : State<T>
{
    private readonly Func<CancellationToken, Task<T>> _factory;
    private readonly IObservableState[]? _explicitDependencies;
    private readonly Dictionary<IObservableState, IDisposable> _subscriptions =
        new(ReferenceEqualityComparer.Instance);
    private readonly object _runGate = new();

    private CancellationTokenSource? _cts;
    private TaskCompletionSource<bool> _completion = new();
    private long _version;
    private int _refreshScheduled;
    private bool _isRunning;
    private Exception? _error;
    private bool _disposed;

    public AsyncState(
        Func<CancellationToken, Task<T>> factory,
        T initialValue = default!,
        IObservableState[]? dependencies = null,
        bool autoRun = true,
        Dispatcher? dispatcher = null)
        : base(initialValue, dispatcher)
    {
        ArgumentNullException.ThrowIfNull(factory);
        _factory = factory;
        // An empty array is treated like null, so the state falls back to recording dependencies
        // automatically.
        _explicitDependencies = dependencies is { Length: > 0 } ? dependencies : null;
        // Completion starts already finished, so awaiting it before any run returns at once.
        _completion.SetResult(true);
        // CancelCommand's CanExecute reads IsRunning, so SetRunState re-notifies it whenever a run
        // starts or ends.
        CancelCommand = new RelayCommand(Cancel, () => IsRunning);
        RefreshCommand = new RelayCommand(Refresh);

        if (_explicitDependencies is not null)
        {
            foreach (var dependency in _explicitDependencies)
            {
                Subscribe(dependency);
            }
        }

        if (autoRun)
        {
            Refresh();
        }
    }

    public override bool IsReadOnly => true;
    public bool IsRunning => _isRunning;
    public Exception? Error => _error;
    public string? ErrorMessage => _error?.Message;
    public bool HasError => _error is not null;
    public IRelayCommand CancelCommand { get; }
    public IRelayCommand RefreshCommand { get; }
    /// <summary>
    /// 실행이 끝나면 완료되는 작업입니다. 취소 및 오류도 완료로 간주합니다.
    /// </summary>
    public Task Completion => _completion.Task;

    /// <summary>
    /// 상태 자신과 값의 관찰 스트림으로 분해합니다.
    /// </summary>
    public void Deconstruct(out State<T> state, out IObservable<T> observed)
    {
        state = this;
        observed = Observed;
    }

    /// <summary>
    /// 식을 다시 실행하고, 이어서 완료하는 값을 현재 값으로 게시합니다. 이전 실행이 진행 중이면
    /// 취소하며 그 결과는 게시하지 않습니다.
    /// </summary>
    public void Refresh()
    {
        CancellationTokenSource cts;
        long version;
        lock (_runGate)
        {
            if (_disposed)
            {
                return;
            }
            // The old token is cancelled before being replaced; a run that ignores it still cannot
            // publish, because its version is retired on the following lines.
            _cts?.Cancel();
            _cts?.Dispose();
            cts = new CancellationTokenSource();
            _cts = cts;
            // Example: two quick refreshes give versions 1 and 2, so when run 1 completes later,
            // IsCurrent(1) is false and its result is dropped.
            version = _version = _version + 1;
            // A pending completion source is reused, so callers awaiting Completion during
            // overlapping refreshes are released only when the latest run finishes.
            // RunContinuationsAsynchronously keeps awaiting code from running inline inside
            // TrySetResult.
            if (_completion.Task.IsCompleted)
            {
                _completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
        }
        SetRunState(true, null);
        try
        {
            Task<T> task;
            if (_explicitDependencies is not null)
            {
                // 외부 의존을 사용하는 경우, 본문 안의 읽기를 추가 구독으로 기록하지 않습니다.
                task = DependencyTracker.Untracked(() => _factory(cts.Token));
            }
            else
            {
                // Capture records reads made on this thread only until the factory returns its
                // task, so states read after the first incomplete await are not subscribed.
                task = DependencyTracker.Capture(() => _factory(cts.Token), out var dependencies);
                // Subscriptions are synced under the same lock that Dispose uses to clear them.
                lock (_runGate)
                {
                    SyncSubscriptions(dependencies);
                }
            }
            // The task is not awaited here; AwaitAsync catches every outcome and reports it
            // through Complete.
            _ = AwaitAsync(task, version);
        }
        catch (Exception exception)
        {
            // Reached when the factory throws before returning a task, or when dependency capture
            // or syncing fails; the error is shown only if this run is still current.
            Complete(version, exception);
        }
    }

    /// <summary>
    /// 진행 중인 실행을 취소합니다. 현재 값은 유지되며 마지막 결과도 적용하지 않습니다.
    /// </summary>
    public void Cancel()
    {
        long version;
        lock (_runGate)
        {
            _cts?.Cancel();
            // The running version is retired, so a factory that ignores the token publishes
            // nothing; completing with the new version marks the run finished and ends
            // Completion, without changing Value.
            version = ++_version;
        }
        Complete(version, null);
    }

    protected override void Dispose(bool disposing)
    {
        lock (_runGate)
        {
            _disposed = true;
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            foreach (var subscription in _subscriptions.Values)
            {
                subscription.Dispose();
            }
            _subscriptions.Clear();
        }
        base.Dispose(disposing);
    }

    private async Task AwaitAsync(Task<T> task, long version)
    {
        try
        {
            // With no captured context, the code after this await may run on a pool thread, which
            // is why SetRunState marshals the command notification.
            var result = await task.ConfigureAwait(false);
            if (IsCurrent(version))
            {
                // The reducer ignores the previous value, so a finished current run always
                // replaces it.
                UpdateCore(_ => result);
            }
            Complete(version, null);
        }
        catch (OperationCanceledException)
        {
            // A cancelled run ends without an error and leaves Value unchanged.
            Complete(version, null);
        }
        catch (Exception exception)
        {
            Complete(version, exception);
        }
    }

    private bool IsCurrent(long version)
    {
        lock (_runGate)
        {
            return version == _version;
        }
    }

    /// <summary>
    /// A stale version returns before touching run state, so a superseded run cannot clear
    /// IsRunning or finish Completion while a newer run is still going.
    /// </summary>
    private void Complete(long version, Exception? error)
    {
        TaskCompletionSource<bool> completion;
        lock (_runGate)
        {
            if (version != _version)
            {
                return;
            }
            completion = _completion;
        }
        SetRunState(false, error);
        completion.TrySetResult(true);
    }

    private void SetRunState(bool running, Exception? error)
    {
        _isRunning = running;
        _error = error;
        RaiseProperty(nameof(IsRunning));
        RaiseProperty(nameof(Error));
        RaiseProperty(nameof(ErrorMessage));
        RaiseProperty(nameof(HasError));
        // CanExecuteChanged is raised directly when Dispatch reports access to its thread, and is
        // queued through it otherwise.
        if (Dispatch.CheckAccess())
        {
            CancelCommand.NotifyCanExecuteChanged();
        }
        else
        {
            Dispatch.InvokeAsync(CancelCommand.NotifyCanExecuteChanged);
        }
    }

    private void Subscribe(IObservableState dependency)
    {
        if (!_subscriptions.ContainsKey(dependency))
        {
            // The reference-equality dictionary keeps one subscription per state instance, however
            // often that state is read.
            _subscriptions[dependency] = dependency.SubscribeChanged(OnDependencyChanged);
        }
    }

    private void OnDependencyChanged()
    {
        // The flag is read without the lock; Refresh checks it again under _runGate before
        // starting.
        if (_disposed)
        {
            return;
        }
        // Changes that arrive before the queued refresh runs are folded into it: only the first
        // change sets the flag and queues work.
        if (Interlocked.Exchange(ref _refreshScheduled, 1) != 0)
        {
            return;
        }
        Dispatch.InvokeAsync(() =>
        {
            // The flag is cleared before Refresh, so a change made during that refresh queues
            // another one.
            Volatile.Write(ref _refreshScheduled, 0);
            Refresh();
        });
    }

    private void SyncSubscriptions(HashSet<IObservableState> dependencies)
    {
        // Removing itself keeps the state from subscribing to its own changes when the factory
        // reads its own value.
        dependencies.Remove(this);
        List<IObservableState>? stale = null;
        // Subscriptions to states no longer read are disposed, new ones are added, and existing
        // ones are kept.
        foreach (var pair in _subscriptions)
        {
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
}

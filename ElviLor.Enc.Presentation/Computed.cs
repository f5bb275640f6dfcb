using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 다른 반응 상태에서 완전히 유도된 읽기 전용 상태입니다. 식에서 읽은 원본을 자동 의존으로
/// 구독하며, 원본이 변경되면 다시 계산합니다.
/// </summary>
public sealed class Computed<T> : State<T>
{
    private readonly Func<T> _compute;
    private readonly IObservableState[]? _explicitDependencies;
    private readonly Dictionary<IObservableState, IDisposable> _subscriptions =
        new(ReferenceEqualityComparer.Instance);
    private readonly object _computeGate = new();

    /// <summary>
    /// Starts dirty so the constructor's Recompute actually evaluates the expression.
    /// </summary>
    private volatile bool _dirty = true;
    private int _refreshScheduled;
    /// <summary>
    /// Counts dependency changes, so a change that arrives while the expression runs keeps the
    /// state dirty.
    /// </summary>
    private int _changeCount;
    private int _computeCount;
    private bool _disposed;

    public Computed(
        Func<T> compute,
        IObservableState[]? dependencies = null,
        Dispatcher? dispatcher = null,
        IEqualityComparer<T>? comparer = null)
        : base(default!, dispatcher, comparer)
    {
        ArgumentNullException.ThrowIfNull(compute);
        _compute = compute;
        _explicitDependencies = dependencies is { Length: > 0 } ? dependencies : null;

        if (_explicitDependencies is not null)
        {
            foreach (var dependency in _explicitDependencies)
            {
                Subscribe(dependency);
            }
        }
        Recompute();
    }

    public override bool IsReadOnly => true;
    /// <summary>
    /// 식이 실행된 횟수입니다. 테스트에서 캐시 동작을 관찰하는 데 사용합니다.
    /// </summary>
    public int ComputeCount => _computeCount;
    /// <summary>
    /// 구독 중인 의존 수입니다. 중복 구독이 없음을 관찰하는 데 사용합니다.
    /// </summary>
    public int DependencyCount
    {
        get { lock (_computeGate) { return _subscriptions.Count; } }
    }

    public void Deconstruct(out State<T> state, out IObservable<T> observed)
    {
        state = this;
        observed = Observed;
    }

    /// <summary>
    /// 의존 변경이 없어도 다시 계산하도록 강제합니다.
    /// </summary>
    public void Invalidate() => OnDependencyChanged();

    protected override T ReadCore()
    {
        if (_dirty)
        {
            // Reading while dirty computes synchronously, so a value is never stale when read.
            Recompute();
        }
        return base.ReadCore();
    }

    protected override void FlushCore()
    {
        if (_dirty)
        {
            Recompute();
        }
        base.FlushCore();
    }

    protected override void Dispose(bool disposing)
    {
        lock (_computeGate)
        {
            _disposed = true;
            foreach (var subscription in _subscriptions.Values)
            {
                subscription.Dispose();
            }
            _subscriptions.Clear();
        }
        base.Dispose(disposing);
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
        // Marked dirty before any scheduling so a read on another path recomputes even if the
        // queued work has not run yet.
        Interlocked.Increment(ref _changeCount);
        _dirty = true;
        // 배치 내부에서는 큐에만 등록하고, 배치 끝에서 다시 계산합니다.
        if (StateBatch.TryEnqueue(this))
        {
            return;
        }
        // On the dispatcher thread the value is recomputed at once; from other threads one pending
        // recompute is queued.
        if (Dispatch.CheckAccess())
        {
            Recompute();
        }
        else if (Interlocked.Exchange(ref _refreshScheduled, 1) == 0)
        {
            Dispatch.InvokeAsync(() =>
            {
                Volatile.Write(ref _refreshScheduled, 0);
                // A synchronous read may already have recomputed, in which case the queued work
                // does nothing.
                if (_dirty)
                {
                    Recompute();
                }
            });
        }
    }

    private void Recompute()
    {
        lock (_computeGate)
        {
            // 이미 계산된 뒤의 중복 호출이 같은 식을 한 번 더 실행하지 않도록 가드합니다.
            if (!_dirty || _disposed)
            {
                return;
            }
            int seenChanges = Volatile.Read(ref _changeCount);
            T value;
            if (_explicitDependencies is not null)
            {
                // With explicit dependencies, reads inside the expression are not recorded so they
                // add no subscriptions.
                value = DependencyTracker.Untracked(_compute);
            }
            else
            {
                value = DependencyTracker.Capture(_compute, out var dependencies);
                SyncSubscriptions(dependencies);
            }
            // Cleared only after the expression and subscription sync succeed; if compute throws,
            // the state stays dirty and the next read retries. A change counted meanwhile keeps it
            // dirty, so the refresh queued for that change still recomputes.
            _dirty = seenChanges != Volatile.Read(ref _changeCount);
            _computeCount++;
            UpdateCore(_ => value);
        }
    }

    private void SyncSubscriptions(HashSet<IObservableState> dependencies)
    {
        // Removing itself prevents a self-subscription that would recompute forever.
        dependencies.Remove(this);
        List<IObservableState>? stale = null;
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

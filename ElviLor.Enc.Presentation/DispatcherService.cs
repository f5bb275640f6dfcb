/*
 * Implements IDispatcherService by forwarding each call to one WPF Dispatcher and replacing each
 * null optional argument with a default first. Synchronous Invoke defaults to Send priority, no
 * cancellation and Timeout.InfiniteTimeSpan, so with no timeout given the caller blocks until the
 * work has run. InvokeAsync defaults to Normal priority and returns the DispatcherOperation's
 * Task, which completes when the queued work finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 주어진 <see cref="Dispatcher"/> 위에서 동작하는 <see cref="IDispatcherService"/> 구현입니다.
/// </summary>
public sealed class DispatcherService : IDispatcherService
{
    /// <summary>
    /// Every call targets this dispatcher, and it stays fixed for the service's lifetime.
    /// </summary>
    private readonly Dispatcher _dispatcher;

    /// <summary>
    /// 생성자.
    /// </summary>
    /// <param name="dispatcher">
    /// 작업을 실행할 디스패처.
    /// </param>
    public DispatcherService(Dispatcher dispatcher)
    {
        // A null dispatcher is rejected here so that no later call can fail on it.
        ArgumentNullException.ThrowIfNull(dispatcher);
        _dispatcher = dispatcher;
    }

    /// <inheritdoc />
    public bool CheckAccess() => _dispatcher.CheckAccess();

    /// <inheritdoc />
    public void Invoke(Action action,
        DispatcherPriority? priority = null,
        CancellationToken? cancellationToken = null,
        TimeSpan? timeout = null)
        => _dispatcher.Invoke(action,
            priority ?? DispatcherPriority.Send,
            cancellationToken ?? CancellationToken.None,
            timeout ?? Timeout.InfiniteTimeSpan);

    /// <inheritdoc />
    public TResult Invoke<TResult>(Func<TResult> action,
        DispatcherPriority? priority = null,
        CancellationToken? cancellationToken = null,
        TimeSpan? timeout = null)
        => _dispatcher.Invoke(action,
            priority ?? DispatcherPriority.Send,
            cancellationToken ?? CancellationToken.None,
            timeout ?? Timeout.InfiniteTimeSpan);

    /// <inheritdoc />
    public Task InvokeAsync(Action action,
        DispatcherPriority? priority = null,
        CancellationToken? cancellationToken = null)
        => _dispatcher.InvokeAsync(action,
            priority ?? DispatcherPriority.Normal,
            cancellationToken ?? CancellationToken.None).Task;

    /// <inheritdoc />
    public Task<TResult> InvokeAsync<TResult>(Func<TResult> action,
        DispatcherPriority? priority = null,
        CancellationToken? cancellationToken = null)
        => _dispatcher.InvokeAsync(action,
            priority ?? DispatcherPriority.Normal,
            cancellationToken ?? CancellationToken.None).Task;
}

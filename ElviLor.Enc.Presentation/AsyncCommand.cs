using System.Diagnostics;
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     비동기 델리게이트를 감싸는 ICommand 구현체.
///
///     CommunityToolkit.Mvvm AsyncRelayCommand 대체용 경량 구현.
///
///     최신 실행만 유효하도록 CancellationToken 을 제공하며, serialize: true 이면 이전 실행 완료 후 순차 실행된다.
/// </summary>
public class AsyncCommand : AsyncCommandBase
{
    private readonly Func<CancellationToken, Task>? _execute;
    private readonly Func<bool>? _canExecute;

    /// <summary>
    ///     최신 실행만 유효하도록 CancellationToken 을 제공하는 비동기 명령을 만든다. serialize: true 이면 순차 실행한다.
    /// </summary>
    public AsyncCommand(
        Func<CancellationToken, Task>? execute,
        Func<bool>? canExecute = null,
        IErrorHandler? errorHandler = null,
        bool serialize = false)
        : base(errorHandler, serialize)
    {
        ArgumentNullException.ThrowIfNull(execute, nameof(execute));
        this._execute = execute;
        this._canExecute = canExecute;
    }

    /// <summary>
    /// Overload for delegates that take no token; the wrapper drops the token, so such a body can
    /// only be cancelled by its own means.
    /// </summary>
    public AsyncCommand(
        Func<Task>? execute,
        Func<bool>? canExecute = null,
        IErrorHandler? errorHandler = null,
        bool serialize = false)
        : this(_ => execute!(), canExecute, errorHandler, serialize)
    {
        // The wrapper lambda captures execute lazily, so this check is what makes a null delegate
        // fail at construction instead of at first run.
        ArgumentNullException.ThrowIfNull(execute, nameof(execute));
    }

    /// <summary>
    ///     매개변수 없이 실행 가능 여부를 판단한다.
    /// </summary>
    protected override bool CanExecuteCore(object? parameter)
    {
        return this._canExecute?.Invoke() ?? true;
    }

    /// <summary>
    ///     매개변수 없는 비동기 델리게이트를 취소 토큰과 함께 실행한다.
    /// </summary>
    protected override Task ExecuteCore(object? parameter, CancellationToken token)
    {
        return this._execute!(token);
    }

    /// <summary>
    ///     명령을 비동기적으로 실행하고 완료까지 기다린다. 실행 가능 여부와 오류 처리는 명령 설정을 따른다.
    /// </summary>
    public Task ExecuteAsync()
    {
        return base.ExecuteAsync(null);
    }
}

/// <summary>
///     매개변수를 받는 비동기 명령 구현체.
///
///     최신 실행만 유효하도록 CancellationToken 을 제공하며, serialize: true 이면 이전 실행 완료 후 순차 실행된다.
/// </summary>
public class AsyncCommand<T> : AsyncCommandBase
{
    private readonly Func<T, CancellationToken, Task>? _execute;
    private readonly Func<T, bool>? _canExecute;

    /// <summary>
    ///     최신 실행만 유효하도록 CancellationToken 을 제공하는 비동기 명령을 만든다. serialize: true 이면 순차 실행한다.
    /// </summary>
    public AsyncCommand(
        Func<T, CancellationToken, Task>? execute,
        Func<T, bool>? canExecute = null,
        IErrorHandler? errorHandler = null,
        bool serialize = false)
        : base(errorHandler, serialize)
    {
        ArgumentNullException.ThrowIfNull(execute, nameof(execute));
        this._execute = execute;
        this._canExecute = canExecute;
    }

    /// <summary>
    /// Overload for delegates that take no token; the token passed to the wrapper is ignored.
    /// </summary>
    public AsyncCommand(
        Func<T, Task>? execute,
        Func<T, bool>? canExecute = null,
        IErrorHandler? errorHandler = null,
        bool serialize = false)
        : this((p, _) => execute!(p), canExecute, errorHandler, serialize)
    {
        ArgumentNullException.ThrowIfNull(execute, nameof(execute));
    }


    /// <summary>
    ///     타입 안전한 매개변수로 실행 가능 여부를 판단한다. 다른 타입 매개변수는 기본값으로 바뀐다.
    /// </summary>
    protected override bool CanExecuteCore(object? parameter)
    {
        return this._canExecute?.Invoke(Cast(parameter)) ?? true;
    }

    /// <summary>
    ///     타입 안전한 매개변수로 비동기 델리게이트를 취소 토큰과 함께 실행한다.
    /// </summary>
    protected override Task ExecuteCore(object? parameter, CancellationToken token)
    {
        return this._execute!(Cast(parameter), token);
    }

    /// <summary>
    ///     타입 매개변수로 명령을 비동기적으로 실행하고 완료까지 기다린다. 실행 가능 여부와 오류 처리는 명령 설정을 따른다.
    /// </summary>
    public Task ExecuteAsync(T parameter)
    {
        return base.ExecuteAsync(parameter);
    }

    /// <summary>
    /// A parameter of another type, or null, becomes default(T), so a value-type T receives 0 or
    /// false rather than an exception.
    /// </summary>
    private static T Cast(object? parameter)
    {
        return parameter is T value ? value : default!;
    }
}

/// <summary>
///     비동기 명령의 공통 동작 구현체.
/// </summary>
public abstract class AsyncCommandBase : System.ComponentModel.INotifyPropertyChanged, System.Windows.Input.ICommand
{
    /// <summary>
    ///     상태 알림 이벤트 인수다. 실행 시작·완료마다 발화하는 PropertyChanged 의 인수 인스턴스를 클래스당 하나로 공유한다.
    /// </summary>
    private static readonly System.ComponentModel.PropertyChangedEventArgs IsRunningChangedArgs
        = new(nameof(IsRunning));

    private readonly IErrorHandler? _errorHandler;
    private readonly SerialTaskQueue? _queue;

    private CancellationTokenSource? _cts;
    /// <summary>
    /// Count of executions in flight: 0 or 1 without a queue, any number of queued runs with one.
    /// </summary>
    private int _running;


    protected AsyncCommandBase(IErrorHandler? errorHandler, bool serialize)
    {
        this._errorHandler = errorHandler;
        this._queue = serialize ? new SerialTaskQueue() : null;
    }


    /// <summary>
    ///     하위 클래스에서 매개변수에 따른 실행 가능 여부 판단 방식을 정의한다.
    /// </summary>
    protected abstract bool CanExecuteCore(object? parameter);

    /// <summary>
    ///     하위 클래스가 타입 변환을 완료한 매개변수와 취소 토큰으로 비동기 실행 본문을 수행한다.
    /// </summary>
    protected abstract Task ExecuteCore(object? parameter, CancellationToken token);


    /// <summary>
    ///     실행 상태 변경 알림.
    /// </summary>
    public event System.EventHandler? CanExecuteChanged;


    /// <summary>
    ///     상태 변경 알림.
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;


    /// <summary>
    ///     명령 실행 여부.
    /// </summary>
    public bool IsRunning => Volatile.Read(ref this._running) > 0;


    /// <summary>
    ///     매개변수와 현재 실행 상태를 모두 반영해 실행 가능 여부를 판단한다.
    /// </summary>
    public bool CanExecute(object? parameter)
    {
        // With a queue, a running command still reports executable because new runs wait in line
        // instead of being dropped.
        return (this._queue != null || !this.IsRunning) && this.CanExecuteCore(parameter);
    }


    /// <summary>
    ///     호출 위치를 기다리지 않는 UI 명령 실행 진입점. 이벤트 처리 경계에서 명령시작후 비동기 실행을 분리한다.
    /// </summary>
    public void Execute(object? parameter)
    {
        // The returned task is discarded; errors do not escape here because ExecuteAsync routes
        // them to HandleError.
        _ = this.ExecuteAsync(parameter);
    }


    /// <summary>
    ///     진행 중인 최신 실행에 취소를 요청한다.
    /// </summary>
    public void Cancel()
    {
        try
        {
            // The source can be disposed between the read and Cancel by a finishing run, hence the
            // swallowed ObjectDisposedException.
            this._cts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }


    /// <summary>
    ///     UI 스레드에서 CanExecuteChanged 를 발화한다.
    /// </summary>
    public void RaiseCanExecuteChanged()
    {
        OnUi(() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty));
    }

    /// <summary>
    ///     비동기 명령을 확인하고 실행 중·취소·완료 상태까지 관리한다.
    /// </summary>
    public async Task ExecuteAsync(object? parameter)
    {
        // Checks only the delegate condition, not IsRunning; the running guard follows so
        // concurrent callers cannot both pass.
        if (!this.CanExecuteCore(parameter)) return;

        // 직렬화 모드가 아니면 동시 실행을 차단하고, 직렬화 모드는 대기열로 이어붙인다.
        if (this._queue == null && Interlocked.CompareExchange(ref this._running, 1, 0) != 0) return;

        // The counter rises before queuing so IsRunning is true while the run waits behind earlier
        // ones.
        if (this._queue != null) Interlocked.Increment(ref this._running);
        this.NotifyRunningChanged();

        var cts = new CancellationTokenSource();
        // Only the newest source is kept, so Cancel reaches the latest run; an older queued run
        // keeps its own token and is not cancelled.
        this._cts = cts;

        try
        {
            if (this._queue != null)
                await this._queue.Enqueue(() => this.ExecuteCore(parameter, cts.Token));
            else
                await this.ExecuteCore(parameter, cts.Token);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            // Cancellation is swallowed above, so only real failures reach the error handler.
            this.HandleError(ex);
        }
        finally
        {
            // 자신의 세대인 경우에만 취소 토큰 참조를 제거한다.
            Interlocked.CompareExchange(ref this._cts, null, cts);
            // Disposed even when another run already replaced _cts, since each run owns exactly
            // the source it created.
            cts.Dispose();
            if (this._queue == null)
                Volatile.Write(ref this._running, 0);
            else
                Interlocked.Decrement(ref this._running);

            // Raised in finally so the UI re-enables the command on success, cancellation and
            // failure alike.
            this.NotifyRunningChanged();
        }
    }

    private void HandleError(Exception ex)
    {
        // An explicit handler wins; otherwise one is looked up at failure time, and without either
        // the error is only traced.
        var handler = this._errorHandler ?? ContainerProvider.Resolve<IErrorHandler>();
        if (handler != null)
            handler.HandleError(ex);
        else
            Trace.TraceError($"[AsyncCommand] 처리기 없는 예외: {ex}");
    }

    /// <summary>
    ///     IsRunning·CanExecute 변경을 UI 스레드에서 통지한다. 실행 완료 후 백그라운드 스레드에서도 호출될 수 있다.
    /// </summary>
    private void NotifyRunningChanged()
    {
        OnUi(() =>
        {
            this.PropertyChanged?.Invoke(this, IsRunningChangedArgs);
            this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        });
    }

    private static void OnUi(System.Action action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // With no application or when already on the UI thread the action runs at once; otherwise
        // it is posted without waiting.
        if (dispatcher == null || dispatcher.CheckAccess())
            action();
        else
            dispatcher.InvokeAsync(action);
    }
}

using System;
using System.ComponentModel;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using System.Reactive.Disposables;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Owner for states created by hooks: relays their property events under their names, sends
/// broadcasts and disposes them all when it is disposed.
/// </summary>
public sealed class StateContainer : IStateOwner, INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
{
    /// <summary>
    /// Process-wide instance, never disposed here.
    /// </summary>
    public static StateContainer Global { get; } = new();

    private bool _disposed;
    private readonly CompositeDisposable _disposables = [];

    /// <summary>
    /// 생성자.
    /// </summary>
    /// <param name="dispatcher">
    /// 디스패처.
    /// </param>
    public StateContainer(Dispatcher? dispatcher = null)
    {
        StateDispatcher = dispatcher;
    }

    // ── INotifyPropertyChanged 구현 ─
    /// <summary>
    /// PropertyChanged 이벤트.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// PropertyChanging 이벤트.
    /// </summary>
    public event PropertyChangingEventHandler? PropertyChanging;

    /// <summary>
    /// 디스패처 속성.
    /// </summary>
    public Dispatcher? StateDispatcher { get; }

    /// <summary>
    /// 소멸 여부.
    /// </summary>
    public bool IsDisposed => _disposed;

    /// <summary>
    /// 소멸 상태 객체 등록.
    /// </summary>
    /// <param name="disposable">
    /// 상태.
    /// </param>
    public void RegisterStateDisposable(IDisposable disposable)
    {
        ArgumentNullException.ThrowIfNull(disposable);

        // Registering after disposal disposes the item at once so nothing outlives the container.
        if (_disposed)
        {
            disposable.Dispose();
            return;
        }

        _disposables.Add(disposable);
    }

    /// <summary>
    /// 속성 변경 확인.
    /// </summary>
    /// <param name="propertyName">
    /// 속성 이름.
    /// </param>    
    public void RaiseStatePropertyChanging(string propertyName)
    {
        PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
    }

    /// <summary>
    /// 속성 변경 확인.
    /// </summary>
    /// <param name="propertyName">
    /// 속성 이름.
    /// </param>    
    public void RaiseStatePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// 속성 변경을 전역 메시지 버스로 브로드캐스트합니다.
    /// </summary>
    /// <typeparam name="T">
    /// 값 타입.
    /// </typeparam>
    /// <param name="oldValue">
    /// 기존 값.
    /// </param>
    /// <param name="newValue">
    /// 새로운 값.
    /// </param>
    /// <param name="propertyName">
    /// 속성 이름.
    /// </param>
    public void BroadcastStateChanged<T>(T oldValue, T newValue, string propertyName)
    {
        // WeakReferenceMessenger 를 쓰므로 수신 측이 사라지면 메모리 누수 없이 자동 해제됩니다.
        WeakReferenceMessenger.Default.Send(new PropertyChangedMessage<T>(this, propertyName, oldValue, newValue));
    }

    /// <summary>
    /// 속성 검증 오류.
    /// </summary>
    /// <param name="value">
    /// 대상 값.
    /// </param>
    /// <param name="propertyName">
    /// 속성 이름.
    /// </param>
    public void ValidateStateProperty(object? value, string propertyName)
    {
    }

    /// <summary>
    /// 상태 메시지 등록.
    /// </summary>
    /// <typeparam name="TMessage">
    /// 메시지 타입.
    /// </typeparam>
    /// <param name="handler">
    /// 메시지 핸들러.
    /// </param>
    public IDisposable RegisterStateMessage<TMessage>(Action<TMessage> handler)
        where TMessage : class
    {
        ArgumentNullException.ThrowIfNull(handler);

        // 익명 토큰을 써서 다른 컨테이너·리시버의 같은 메시지 등록과 겹치지 않도록 합니다.
        var token = new object();

        // The token is the recipient; only the returned handle holds a strong reference to it, so
        // once that handle is unreachable the weak messenger may drop the handler. Keep the handle
        // alive.
        WeakReferenceMessenger.Default.Register<TMessage>(token, (_, message) => handler(message));

        return Disposable.Create(
            () => WeakReferenceMessenger.Default.Unregister<TMessage>(token));
    }

    // 소멸 === 구독해지.
    /// <summary>
    /// 리소스 해제.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;

        // Disposes every registered state and subscription; later registrations are disposed at
        // once.
        _disposables.Dispose();
    }
}

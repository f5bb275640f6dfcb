using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 바쁨 상태(로딩 오버레이 등) 진리원. Begin이 반환한 핸들을 Dispose하면 종료한다.
/// 여러 구간이 동시에 바쁠 수 있으므로(상위 뷰 로딩 중 하위 컨트롤의 미리보기 갱신)
/// 스택으로 관리해 IsBusy는 "하나라도 진행 중"을 뜻한다.
/// 스레드 안전 — PropertyChanged는 UI 스레드에서만 발행한다.
/// </summary>
public class BusyService : IBusyService, INotifyPropertyChanged
{
    private readonly object _sync = new();
    private readonly List<BusyScope> _scopes = new();

    private static readonly PropertyChangedEventArgs IsBusyChangedArgs = new(nameof(IsBusy));
    private static readonly PropertyChangedEventArgs MessageChangedArgs = new(nameof(Message));

    /// <inheritdoc />
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <inheritdoc />
    public bool IsBusy
    {
        get
        {
            lock (_sync)
                return _scopes.Count > 0;
        }
    }

    /// <inheritdoc />
    public string? Message
    {
        get
        {
            lock (_sync)
                return _scopes.Count > 0 ? _scopes[^1].Message : null;
        }
    }

    /// <inheritdoc />
    public IDisposable Begin(string? message = null)
    {
        var scope = new BusyScope(this, message);
        lock (_sync)
            _scopes.Add(scope);
        // Notify runs outside the lock, so handlers that read IsBusy cannot deadlock.
        Notify();
        return scope;
    }

    private void End(BusyScope scope)
    {
        lock (_sync)
        {
            // Scopes are removed by identity, so ending one in the middle of the list is fine.
            if (!_scopes.Remove(scope))
                return; // 중복 Dispose
        }
        Notify();
    }

    // 바인딩 소스를 갱신하는 이벤트는 UI 스레드에서 발행한다.
    private void Notify()
    {
        var dispatcher = Application.Current?.Dispatcher;
        // Without an Application, for example in tests, the event is raised on the calling thread.
        if (dispatcher == null || dispatcher.CheckAccess())
            RaiseChanged();
        else
            _ = dispatcher.InvokeAsync(RaiseChanged);
    }

    private void RaiseChanged()
    {
        PropertyChanged?.Invoke(this, IsBusyChangedArgs);
        PropertyChanged?.Invoke(this, MessageChangedArgs);
    }

    private sealed class BusyScope : IDisposable
    {
        private BusyService? _owner;

        internal BusyScope(BusyService owner, string? message)
        {
            _owner = owner;
            Message = message;
        }

        internal string? Message { get; }

        public void Dispose()
        {
            var owner = _owner;
            // The owner is cleared first, so a second Dispose does nothing.
            _owner = null;
            owner?.End(this);
        }
    }
}

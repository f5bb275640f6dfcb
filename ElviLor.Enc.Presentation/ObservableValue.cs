using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// UI 상태 값을 표현하는 선언적 상태 객체입니다.
/// <para>
/// <see cref="Set"/>로 값을 설정하면 실제 알림은 다음 렌더 틱으로 합쳐지며,
/// 생성자에서 throttle을 지정하면 갱신 간격이 하한 이하로 압축됩니다.
/// UpdateRate가 초당 수천 번이든 초당 5번이든, UI에 나오는 PropertyChanged는 초당 상한을 넘지 않습니다.
/// </para>
/// </summary>
[Obsolete("State<T>로 대체되었습니다 — new State<T>(value).WithThrottle(...) 또는 this.UseState(...)를 사용하세요.")]
public class ObservableValue<T> : INotifyPropertyChanged
{
    #region Variables...

    /// <summary>
    /// Always given, or resolved in the constructor: a passed dispatcher first, then the
    /// application's, then the constructing thread's.
    /// </summary>
    private readonly Dispatcher _dispatcher;
    private readonly TimeSpan _throttle;    // TimeSpan.Zero면 제한 없이 합치기만 함

    private T _value;
    private bool _raiseScheduled;           // Raise가 큐잉됐거나 UI에서 실행 중

    // Throttle 상태 — Raise는 항상 UI에서 실행되므로 잠금 없이 접근
    private long _lastRaiseTick;
    private DispatcherTimer? _trailingTimer;

    private readonly object _sync = new();

    #endregion

    public ObservableValue(T initialValue = default!, TimeSpan? throttle = null, Dispatcher? dispatcher = null)
    {
        _value = initialValue;
        _throttle = throttle ?? TimeSpan.Zero;
        _dispatcher = dispatcher
                      ?? Application.Current?.Dispatcher
                      ?? Dispatcher.CurrentDispatcher;
    }

    #region Properties...

    /// <summary>값이 변경되면 발생합니다.</summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>현재 값입니다. UI 스레드에서 사용하세요.</summary>
    public T Value
    {
        get { lock (_sync) return _value; }
        set => Set(value);
    }

    #endregion

    #region Methods...

    /// <summary>값을 설정합니다. 스레드 안전하며, 같은 렌더 틱의 여러 설정은 최종값 1회로 합쳐집니다.</summary>
    public void Set(T newValue)
    {
        lock (_sync)
        {
            _value = newValue;
            // Several Sets before the queued Raise runs produce one notice, and handlers read the
            // latest value when it fires.
            if (_raiseScheduled) return;        // 이미 큐잉됨 — 최종값이 실리니 누락 없음
            _raiseScheduled = true;
        }

        // Queued outside the lock so a Set on a worker thread never holds _sync while talking to
        // the dispatcher.
        _dispatcher.InvokeAsync(Raise);
    }

    private void Raise()
    {
        // Throttle — 하한보다 빨리 도달하면 나중으로 미룸(최종 갱신 보장, 알림 횟수만 감소)
        if (_throttle > TimeSpan.Zero)
        {
            long now = Environment.TickCount64;
            // With a 200 ms throttle and the last notice 150 ms ago, wait is 50 ms and the notice
            // is pushed to a timer.
            long wait = (long)_throttle.TotalMilliseconds - (now - _lastRaiseTick);
            if (wait > 0)
            {
                if (_trailingTimer is null)
                {
                    _trailingTimer = new DispatcherTimer(DispatcherPriority.Normal, _dispatcher);
                    // The timer stops before calling Raise so it fires once, and Raise checks the
                    // elapsed time again.
                    _trailingTimer.Tick += (_, _) => { _trailingTimer!.Stop(); Raise(); };
                }
                _trailingTimer.Interval = TimeSpan.FromMilliseconds(wait);
                _trailingTimer.Start();
                return;
            }
            // _raiseScheduled stays true while the timer waits, so Sets during the wait queue
            // nothing extra.
            _lastRaiseTick = now;
        }

        // 게이트 해제 — 이 사이에 Set된 값은 다시 Raise를 예약
        lock (_sync) _raiseScheduled = false;

        // The gate is cleared before invoking, so a Set made inside a handler schedules a fresh
        // Raise.
        PropertyChanged?.Invoke(this, ValueChangedArgs);
    }

    #endregion

    private static readonly PropertyChangedEventArgs ValueChangedArgs = new(nameof(Value));
}

using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 기존 CLR 속성을 신호로 감쌉니다. 읽기는 getter를 직접 호출하고, 쓰기는 값이 바뀔 때만 setter를
/// 호출하며, 변경 알림은 외부 관찰 원본에서 받아 게시합니다. 기존 INotifyPropertyChanged 속성에
/// 식을 묶는 마이그레이션 경로를 제공하며, 쓰기 경로에서는 발행하지 않습니다.
/// </summary>
internal sealed class PropertyState<T> : State<T>
{
    private readonly Func<T> _getter;
    private readonly Action<T> _setter;
    private readonly IDisposable _subscription;
    private readonly object _gate = new();
    private T _last;

    public PropertyState(
        Func<T> getter,
        Action<T> setter,
        IObservable<T> changes,
        Dispatcher? dispatcher = null,
        IEqualityComparer<T>? comparer = null)
        : base(getter(), dispatcher, comparer)
    {
        _getter = getter;
        _setter = setter;
        // The getter is called again here so _last starts equal to the current property value.
        _last = getter();
        _subscription = changes.Subscribe(OnSourceChanged);
    }

    /// <summary>
    /// Reads skip any cache and always call the getter, so the value follows the property even
    /// between notifications.
    /// </summary>
    protected override T ReadCore() => _getter();

    protected override T UpdateCore(Func<T, T> reducer)
    {
        lock (_gate)
        {
            var oldValue = _getter();
            var newValue = reducer(oldValue);
            // Equal values skip the setter, so writing the current value does not trigger property
            // change logic.
            if (Comparer.Equals(oldValue, newValue))
            {
                return oldValue;
            }
            // No change is published here; the notification is expected to arrive back through the
            // changes stream.
            _setter(newValue);
            return newValue;
        }
    }

    protected override void Dispose(bool disposing)
    {
        _subscription.Dispose();
        base.Dispose(disposing);
    }

    private void OnSourceChanged(T value)
    {
        T previous;
        lock (_gate)
        {
            // The previous value is swapped under the lock so concurrent notifications each
            // publish a consistent old/new pair.
            previous = _last;
            _last = value;
        }
        PublishExternal(previous, value);
    }
}

using System.Windows;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// <see cref="IProgress{T}"/>를 구현한 Progress 클래스
/// <see cref="Report"/>의 결과를 UI 스레드에서 실행하며,
/// 업데이트 rate를 별도로 지정하실 수 있으며, <see cref="IProgress{T}.Report"/>의 결과를 기반으로
/// 여러 View에서 공통으로 UI 갱신에 활용할 수 있습니다.
/// </summary>
public sealed class UiProgress<T> : IProgress<T>
{
    #region Variables...

    private readonly State<T> _value;
    private readonly Action<T> _handler;

    #endregion

    #region Constructor...

    /// <summary>SamplingInterval이 Null이면 무제한으로 전송합니다.</summary>
    public UiProgress(Action<T> handler, TimeSpan? sampleInterval = null, Dispatcher? dispatcher = null)
    {
        ArgumentNullException.ThrowIfNull(handler);
        _handler = handler;

        // Starts at default(T). The first notice comes only after a Report.
        _value = new State<T>(default, dispatcher);
        // With no interval no throttle is applied, and reports are only merged.
        if (sampleInterval is { } interval) _value.WithThrottle(interval);
        // The handler reads the current value when the notice runs, so it gets the latest report
        // rather than every report.
        _value.PropertyChanged += (_, _) => _handler(_value.Value);
    }

    #endregion

    #region Properties...

    /// <summary>호출부에서 최종적으로 할당된 값 조회를 위한 property입니다.</summary>
    public T LatestValue => _value.Value;

    #endregion

    #region Public Methods...

    /// <inheritdoc/>
    public void Report(T value) => _value.Set(value);

    #endregion
}

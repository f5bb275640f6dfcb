/*
 * Collects WPF data-binding trace events into a bounded, lock-protected list and raises an event
 * for each one. Start attaches a private TraceListener to
 * PresentationTraceSources.DataBindingSource and widens its switch level to include errors, and
 * Stop detaches it and restores the saved level. Every traced event goes through Record, which
 * stores a timestamped BindingError, drops the oldest entries beyond Capacity, and then fires
 * ErrorOccurred outside the lock. Errors hands out a copy, so readers never see the list change
 * under them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

namespace ElviLor.Enc.Presentation;

/// <summary>한 건의 바인딩 오류 기록.</summary>
public sealed class BindingError
{
    internal BindingError(TraceEventType severity, string message)
    {
        Severity = severity;
        Message = message;
        // The local time from DateTime.Now is taken when Record builds the entry, and ToString
        // prints it as HH:mm:ss.fff.
        Timestamp = DateTime.Now;
    }

    /// <summary>발생 시각.</summary>
    public DateTime Timestamp { get; }

    /// <summary>심각도.</summary>
    public TraceEventType Severity { get; }

    /// <summary>오류 메시지.</summary>
    public string Message { get; }

    /// <inheritdoc />
    public override string ToString() => $"[{Timestamp:HH:mm:ss.fff}] {Severity}: {Message}";
}

public sealed class BindingErrorEventArgs : EventArgs
{
    internal BindingErrorEventArgs(BindingError error)
    {
        Error = error;
    }

    /// <summary>기록된 오류.</summary>
    public BindingError Error { get; }
}

/// <summary>
/// WPF PresentationTraceSources.DataBindingSource를 리스닝해 바인딩 오류를 수집한다.
/// </summary>
public static class BindingDiagnostics
{
    /// <summary>
    /// Sync guards only ErrorList; _listener and _previousLevel are read and written without it.
    /// </summary>
    private static readonly object Sync = new();
    private static readonly List<BindingError> ErrorList = new();
    private static CollectingListener? _listener;
    /// <summary>
    /// The switch level saved by Start, which Stop puts back; it holds a meaningful value only
    /// while _listener is non-null.
    /// </summary>
    private static SourceLevels _previousLevel;

    /// <summary>오류 최대 보유 건수.</summary>
    public static int Capacity { get; set; } = 200;

    /// <summary>오류가 기록될 때마다 발생한다.</summary>
    public static event EventHandler<BindingErrorEventArgs>? ErrorOccurred;

    /// <summary>리스닝 중인지 여부.</summary>
    public static bool IsRunning => _listener != null;

    /// <summary>수집된 오류(시간순) 스냅샷.</summary>
    public static IReadOnlyList<BindingError> Errors
    {
        get
        {
            // Copying under the lock keeps the caller's list stable while Record adds or removes
            // entries on other threads.
            lock (Sync)
                return ErrorList.ToList();
        }
    }

    /// <summary>DataBindingSource 리스너를 부착한다 — 중복 호출은 무시한다.</summary>
    public static void Start()
    {
        if (_listener != null) return;

        // Re-reads trace settings before the current switch level is saved.
        PresentationTraceSources.Refresh();
        var source = PresentationTraceSources.DataBindingSource;
        _previousLevel = source.Switch.Level;
        // OR-ing keeps any levels already enabled and adds Error. For example, Off becomes Error,
        // while Warning stays Warning because it already includes Error.
        source.Switch.Level = _previousLevel | SourceLevels.Error;

        _listener = new CollectingListener();
        source.Listeners.Add(_listener);
    }

    /// <summary>리스너를 제거하고 원래 추적 수준으로 되돌린다.</summary>
    public static void Stop()
    {
        // A Stop without a running listener does nothing, so the saved level is never applied
        // twice.
        if (_listener == null) return;

        var source = PresentationTraceSources.DataBindingSource;
        source.Listeners.Remove(_listener);
        source.Switch.Level = _previousLevel;
        _listener = null;
    }

    /// <summary>수집된 오류를 모두 비운다.</summary>
    public static void Clear()
    {
        lock (Sync)
            ErrorList.Clear();
    }

    private static void Record(TraceEventType severity, string message)
    {
        var error = new BindingError(severity, message);
        lock (Sync)
        {
            ErrorList.Add(error);
            // Math.Max(1, Capacity) keeps at least the newest entry even when Capacity is 0 or
            // negative. For example, with Capacity 200, the 201st entry causes one RemoveAt(0),
            // which drops the oldest.
            while (ErrorList.Count > Math.Max(1, Capacity))
                ErrorList.RemoveAt(0);
        }
        // Raised after the lock is released, so handlers that read Errors or call Clear do not run
        // inside it; handlers run on whichever thread traced the event, and the sender is null.
        ErrorOccurred?.Invoke(null, new BindingErrorEventArgs(error));
    }

    private sealed class CollectingListener : TraceListener
    {
        public override void TraceEvent(TraceEventCache? eventCache, string source,
            TraceEventType eventType, int id, string? format, params object?[]? args)
        {
            // Formats only when arguments exist; otherwise the format text is used verbatim, so
            // braces in it are not parsed as placeholders, and a null format becomes an empty
            // string.
            var message = args is { Length: > 0 } && format != null
                              ? string.Format(CultureInfo.InvariantCulture, format, args)
                              : format ?? string.Empty;
            Record(eventType, message);
        }

        public override void TraceEvent(TraceEventCache? eventCache, string source,
            TraceEventType eventType, int id, string? message)
        {
            Record(eventType, message ?? string.Empty);
        }

        /// <summary>
        /// Raw Write and WriteLine output is discarded; only TraceEvent calls produce entries.
        /// </summary>
        public override void Write(string? message)
        {
        }

        public override void WriteLine(string? message)
        {
        }
    }
}

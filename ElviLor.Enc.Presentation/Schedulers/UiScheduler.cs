using System;
using System.Reactive.Concurrency;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation.Schedulers {
    /// <summary>
    /// RX 에서 Dispatcher 스케줄 기능을 제공하기 위한 간단한 IScheduler 구현.
    /// WPF 메인 스레드에 대한 간략한 스케줄링을 제공합니다.
    ///
    /// Dispatcher.FromThread() 는 호출하는 스레드에 Dispatcher가 없으면 null 을 반환한다.
    /// 이 경우 null 을 반환하지 않고 InvalidOperationException 을 throw 한다.
    /// </summary>
    public static class UiScheduler {
        private static DispatcherScheduler? _cached;

        /// <summary>
        /// UI 스레드용 스케줄러.
        /// 다음이 모두 성립하는 컨텍스트에서 예외를 일으킨다.
        /// <list type="bullet">
        /// <item><description>Application.Current 가 없다.</description></item>
        /// <item><description>호출 스레드에 Dispatcher가 없다.</description></item>
        /// </list>
        /// </summary>
        public static IScheduler Default {
            get {
                // The application dispatcher wins over the calling thread's, so a worker thread
                // still gets the UI dispatcher. Dispatcher.FromThread returns null for threads
                // without one.
                var dispatcher = Application.Current?.Dispatcher
                    ?? Dispatcher.FromThread(Thread.CurrentThread)
                    ?? throw new InvalidOperationException(
                        "[UiScheduler] UI Dispatcher를 찾을 수 없습니다.");
                return GetFor(dispatcher);
            }
        }

        /// <summary>
        /// 특정 Dispatcher에 바인딩된 스케줄러를 반환.
        /// Application.Current 이 존재하지 않는 컨텍스트(유닛 테스트 등)에서는 이 메서드를 권장합니다.
        /// </summary>
        public static IScheduler GetFor(Dispatcher dispatcher) {
            ArgumentNullException.ThrowIfNull(dispatcher);
            // Reading into a local keeps the check and the returned value on the same instance.
            var cached = _cached;
            // Only one scheduler is cached, so alternating between two dispatchers creates a new
            // one on each switch.
            if (cached is null || cached.Dispatcher != dispatcher) {
                cached = new DispatcherScheduler(dispatcher, DispatcherPriority.Normal);
                _cached = cached;
            }

            return cached;
        }
    }

}

using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Threading;
using ElviLor.Enc.Presentation.Schedulers;
using Notify = System.ComponentModel.INotifyPropertyChanged;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// RX 스트림을 UI 스레드에서 구독하는 표준 편의 확장.
	/// <para>예: <c>frame.ObserveOnUi().Subscribe(item => ...)</c></para>
	/// </summary>
	public static class ObservableUiExtensions
	{
		/// <summary>
		/// 이후 처리를 UI 스레드로 전환합니다.
		/// </summary>
		public static IObservable<T> ObserveOnUi<T>(this IObservable<T> source)
			=> source.ObserveOn(UiScheduler.Default);

		/// <summary>
		/// 이후 처리를 지정 우선순위로 UI 스레드에 전환합니다.
		/// </summary>
		public static IObservable<T> ObserveOnUi<T>(this IObservable<T> source, DispatcherPriority priority)
		{
			// The cast assumes UiScheduler.Default is a DispatcherScheduler, otherwise it throws
			// InvalidCastException. Each call creates a new scheduler.
			var uiScheduler = (DispatcherScheduler)UiScheduler.Default;
			return source.ObserveOn(new DispatcherScheduler(uiScheduler.Dispatcher, priority));
		}

		/// <summary>
		/// UI 스레드로 전환한 다음 동작을 수행합니다.
		/// 예외는 Trace에 표시합니다.
		/// </summary>
		public static IDisposable SubscribeSafeOnUi<T>(this IObservable<T> source,
			Action<T> onNext, string? tag = null) => source.ObserveOnUi().SubscribeSafe(onNext, tag);

		/// <summary>
		/// 핸들러 예외와 스트림 오류를 Trace에 표시합니다.
		/// 이때, 핸들러 예외가 발생해도 구독을 취소하지 않습니다.
		/// </summary>
		public static IDisposable SubscribeSafe<T>(this IObservable<T> source,
			Action<T> onNext, string? tag = null)
		{
			ArgumentNullException.ThrowIfNull(source, nameof(source));
			ArgumentNullException.ThrowIfNull(onNext, nameof(onNext));

			var name = tag ?? typeof(T).Name;

			// Completion is not traced. Only stream errors and handler exceptions are.
			return source.Subscribe(value =>
			{
				try
				{
					onNext(value);
				}
				catch (Exception ex)
				{
					Trace.TraceError($"[{name}] 구독 핸들러 예외 (구독 유지): {ex}");
				}
			}, ex =>
			{
				Trace.TraceError($"[{name}] 스트림 오류로 구독 종료: {ex}");
			});
		}

		/// <summary>
		/// 소스 값이 새로 도착하면 이전 작업을 취소하고 새 작업을 시작하는 비동기 변환.
		/// 예: 뷰포트 변경 → 이전 렌더 종료 → 새 렌더 시작.
		/// </summary>
		public static IObservable<TResult> SelectLatestAsync<TSource, TResult>(this IObservable<TSource> source,
			Func<TSource, CancellationToken, System.Threading.Tasks.Task<TResult>> selector)
		{
			ArgumentNullException.ThrowIfNull(source);
			ArgumentNullException.ThrowIfNull(selector);

			// Switch disposes the previous FromAsync on each new input, which cancels its token
			// and drops its result. A faulted task ends the whole stream with that error.
			return source
				.Select(input => Observable.FromAsync(token => selector(input, token)))
				.Switch();
		}
	}
}

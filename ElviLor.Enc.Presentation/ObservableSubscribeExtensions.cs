using System;
using System.Diagnostics;
using System.Threading;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// 관례적 구독을 Rx 확장으로 표준화하는 편의 메서드.
	/// 핸들러 예외가 스트림을 죽이지 않도록 감싸고(구독 유지),
	/// 스트림 오류로 인한 종료도 Trace로 남깁니다.
	/// </summary>
	public static class ObservableSubscribeExtensions
	{
		/// <summary>
		/// <paramref name="source"/>를 구독하며 핸들러 예외·스트림 오류를 Trace로 남깁니다.
		/// 구독은 <paramref name="token"/>이 취소되면 해제됩니다.
		/// </summary>
		public static void SubscribeSafe<T>(this IObservable<T> source, Action<T> onNext,
			CancellationToken token, string? tag = null)
		{
			ArgumentNullException.ThrowIfNull(source, nameof(source));
			ArgumentNullException.ThrowIfNull(onNext, nameof(onNext));

			var name = tag ?? typeof(T).Name;

			// This overload returns nothing. The subscription ends only when token is cancelled or
			// the stream terminates. Completion is not traced.
			source.Subscribe(value =>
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
			}, token);
		}
	}
}

using System;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// Change callbacks carry no value, so a subscriber must read the current state itself, and it
    /// must dispose the subscription.
    /// </summary>
    public interface IObservableState {
        string Name {
            get;
        }
        /// <summary>
        /// 상태 변경에 대한 구독을 등록하고 구독 해제용 IDisposable 을 반환합니다.
        /// <para>
        /// 구독 수명 관리는 호출자가 <c>using</c> / <c>Dispose</c> 패턴으로 관리해 주어야 합니다.
        /// </para>
        /// </summary>
        /// <param name="onChanged">상태 변경 시 호출됩니다.</param>
        /// <returns>구독 해제용 IDisposable 입니다. Dispose 시 구독이 제거됩니다.</returns>
        IDisposable SubscribeChanged(Action onChanged);
    }
}

using System;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 공유 상태 정의를 선언할 수 있는 뷰모델 계약입니다.
    /// </summary>
    public interface IStateOwner {
        /// <summary>
        /// 상태 갱신을 마샬링할 디스패처를 가져옵니다.
        /// null 이면 호출 스레드에서 직접 수행합니다.
        /// </summary>
        Dispatcher? StateDispatcher { get; }
        /// <summary>
        /// IDisposable 을 상태 소유자의 수명에 묶습니다.
        /// Dispose 시 자동 해제됩니다.
        /// </summary>
        /// <param name="disposable">수명 관리할 자원입니다.</param>
        void RegisterStateDisposable(IDisposable disposable);
        /// <summary>
        /// 속성 변경 예고 이벤트를 통보합니다.
        /// </summary>
        /// <param name="propertyName">변경될 속성의 이름입니다.</param>
        void RaiseStatePropertyChanging(string propertyName);
        /// <summary>
        /// 속성 변경 완료 이벤트를 통보합니다.
        /// </summary>
        /// <param name="propertyName">변경된 속성의 이름입니다.</param>
        void RaiseStatePropertyChanged(string propertyName);
        /// <summary>
        /// 속성 값이 변경된 이후 뷰모델 전역에 전파합니다.
        /// </summary>
        /// <typeparam name="T">값 형식입니다.</typeparam>
        /// <param name="oldValue">변경 전 값입니다.</param>
        /// <param name="newValue">변경 후 값입니다.</param>
        /// <param name="propertyName">값이 변경된 속성의 이름입니다.</param>
        void BroadcastStateChanged<T>(T oldValue, T newValue, string propertyName);
        /// <summary>
        /// 상태 속성 등록 시 설정값을 검증합니다.
        /// 표준 뷰모델은 검증을 수행하지 않습니다.
        /// </summary>
        void ValidateStateProperty(object? value, string propertyName);
        /// <summary>
        /// 지정된 타입의 메세지를 구독합니다.
        /// 반환된 IDisposable 객체를 통해 메세지 구독을 해지할 수 있습니다.
        /// </summary>
        /// <typeparam name="TMessage">구독할 메세지 타입입니다.</typeparam>
        /// <param name="handler">메세지 수신 시 호출될 핸들러입니다.</param>
        /// <returns>메세지 구독을 해지할 수 있는 IDisposable 객체입니다.</returns>
        IDisposable RegisterStateMessage<TMessage>(Action<TMessage> handler) where TMessage : class;
    }
}

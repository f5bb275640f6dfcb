using System;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 상태 객체(State&lt;T&gt;·Computed&lt;T&gt;·Effect·AsyncState&lt;T&gt;)를 소유·관리하는 컨테이너의 계약.
/// StateContainer가 구현합니다. 이 계약이 있어야 상태 클래스 사이에 순환 참조가 생기지 않습니다.
/// </summary>
public interface IStateOwner
{
    /// <summary>
    /// Passed to states created through hooks as their dispatcher; null lets them resolve one.
    /// </summary>
    Dispatcher? StateDispatcher { get; }

    /// <summary>
    /// 생성된 상태 객체는 소유자(owner)의 소멸 시에 소멸됨.
    /// </summary>
    /// <param name="disposable">
    /// 상태 객체.
    /// </param>
    void RegisterStateDisposable(IDisposable disposable);

    /// <summary>
    /// Raised by states under their own names on the UI thread.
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
    /// 값이 바뀐 상태 객체를 같은 컨테이너에 묶인 다른 컴포넌트에 전역 메시지로 알립니다.
    /// </summary>
    /// <typeparam name="T">
    /// 값 타입.
    /// </typeparam>
    /// <param name="oldValue">
    /// 변경 전 값.
    /// </param>
    /// <param name="newValue">
    /// 변경 후 값.
    /// </param>
    /// <param name="propertyName">
    /// 상태의 이름.
    /// </param>
    void BroadcastStateChanged<T>(T oldValue, T newValue, string propertyName);

    /// <summary>
    /// 바뀐 값의 유효성을 등록된 규칙으로 검증합니다.
    /// </summary>
    /// <param name="value">
    /// 검증할 값(상태의 형식과 무관하게 object로 전달).
    /// </param>
    /// <param name="propertyName">
    /// 상태의 이름.
    /// </param>
    /// <remarks>표준 뷰모델은 검증을 수행하지 않습니다.</remarks>
    void ValidateStateProperty(object? value, string propertyName);

    /// <summary>
    /// 전역 메시지를 구독합니다. 해제 핸들을 돌려줍니다.
    /// </summary>
    /// <typeparam name="TMessage">
    /// 메시지 타입.
    /// </typeparam>
    /// <param name="handler">
    /// 메시지 수신 처리 동작.
    /// </param>
    /// <returns>메세지 구독을 해지할 수 있는 IDisposable 객체입니다.</returns>
    IDisposable RegisterStateMessage<TMessage>(Action<TMessage> handler) where TMessage : class;
}

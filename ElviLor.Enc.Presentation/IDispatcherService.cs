using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// UI 스레드(디스패처)에서 작업을 실행하는 서비스의 계약입니다.
/// 앱은 이 서비스를 컨테이너에 등록하고, State·UIDispatcher가 이를 찾아 씁니다.
/// </summary>
public interface IDispatcherService
{
    /// <summary>
    /// 호출 스레드가 디스패처 스레드인지 확인합니다.
    /// </summary>
    bool CheckAccess();

    /// <summary>
    /// 디스패처 스레드에서 동작을 동기로 실행합니다.
    /// </summary>
    /// <param name="action">실행할 동작입니다.</param>
    /// <param name="priority">우선순위입니다. null 이면 Send 입니다.</param>
    /// <param name="cancellationToken">취소 토큰입니다.</param>
    /// <param name="timeout">대기 시간입니다. null 이면 무제한입니다.</param>
    void Invoke(Action action,
        DispatcherPriority? priority = null,
        CancellationToken? cancellationToken = null,
        TimeSpan? timeout = null);

    /// <summary>
    /// 디스패처 스레드에서 함수를 동기로 실행하고 결과를 돌려줍니다.
    /// </summary>
    TResult Invoke<TResult>(Func<TResult> action,
        DispatcherPriority? priority = null,
        CancellationToken? cancellationToken = null,
        TimeSpan? timeout = null);

    /// <summary>
    /// 디스패처 스레드에 동작을 예약합니다. 동작이 끝나면 완료되는 작업을 돌려줍니다.
    /// </summary>
    /// <param name="action">실행할 동작입니다.</param>
    /// <param name="priority">우선순위입니다. null 이면 Normal 입니다.</param>
    /// <param name="cancellationToken">취소 토큰입니다.</param>
    Task InvokeAsync(Action action,
        DispatcherPriority? priority = null,
        CancellationToken? cancellationToken = null);

    /// <summary>
    /// 디스패처 스레드에 함수를 예약합니다. 함수의 결과로 완료되는 작업을 돌려줍니다.
    /// </summary>
    Task<TResult> InvokeAsync<TResult>(Func<TResult> action,
        DispatcherPriority? priority = null,
        CancellationToken? cancellationToken = null);
}

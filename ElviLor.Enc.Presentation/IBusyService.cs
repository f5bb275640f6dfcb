using System;
using System.ComponentModel;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 비동기 작업의 바쁨 상태를 관리합니다.
    /// </summary>
    public interface IBusyService : INotifyPropertyChanged {
        /// <summary>
        /// 바쁨 상태 여부를 가져옵니다.
        /// </summary>
        bool IsBusy { get; }
        /// <summary>
        /// 사용자 표시 메시지를 가져옵니다.
        /// </summary>
        string? Message { get; }
        /// <summary>
        /// 바쁨 상태를 시작하고 Dispose 시 종료되는 객체를 반환합니다.
        /// </summary>
        /// <param name="message">표시할 메시지입니다.</param>
        IDisposable Begin(string? message = null);
    }
}

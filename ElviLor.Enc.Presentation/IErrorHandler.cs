using System;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 명령·드롭 처리 중 생긴 예외를 앱이 처리하는 계약입니다.
    /// </summary>
    public interface IErrorHandler {
        /// <summary>
        /// 예외를 처리합니다.
        /// </summary>
        /// <param name="exception">처리할 예외입니다.</param>
        void HandleError(Exception exception);
    }
}

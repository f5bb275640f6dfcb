using System;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 소유자 수명과 연결된 상태 갱신 함수입니다.
    /// </summary>
    /// <typeparam name="T">상태 값 형식입니다.</typeparam>
    /// <param name="reducer">현재 값을 다음 값으로 계산하는 순수 함수입니다.</param>
    public delegate T StateUpdater<T>(Func<T, T> reducer);
}

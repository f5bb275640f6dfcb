using System;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 숫자 형식의 조건식의 조건 값입니다.
    /// </summary>
    internal interface INumericCondition {
        /// <summary>
        /// 숫자 비교 조건 값을 반환합니다.
        /// </summary>
        /// <param name="op">비교 연산의 종류입니다.</param>
        Func<object?, bool> GetCondition(OpType op);
    }
}

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 숫자 비교 연산의 종류입니다.
    /// </summary>
    internal enum OpType {
        Less,
        LessEq,
        Greater,
        GreaterEq,
        Eq,
    }
}

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 유틸리티 상태 저장의 불리언 논리방식을 정의한 값입니다.
    /// </summary>
    public enum BooleanLogicMode {
        /// <summary>
        /// 유틸리티 상태 저장의 AND 입니다.
        /// </summary>
        And,
        /// <summary>
        /// 유틸리티 상태 저장의 OR 입니다.
        /// </summary>
        Or,
        /// <summary>
        /// 유틸리티 상태 저장의 XOR 입니다.
        /// </summary>
        Xor
    }
}

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 유틸리티 상태 저장의 비교 조건을 정의한 값입니다.
    /// </summary>
    public enum ComparisonCondition {
        /// <summary>
        /// 유틸리티 상태 저장의 값이 같은지를 비교합니다.
        /// </summary>
        Equal,
        /// <summary>
        /// 유틸리티 상태 저장의 값이 다른지를 비교합니다.
        /// </summary>
        NotEqual,
        /// <summary>
        /// 유틸리티 상태 저장의 값이 미만인지를 비교합니다.
        /// </summary>
        LessThan,
        /// <summary>
        /// 유틸리티 상태 저장의 값이 이하인지를 비교합니다.
        /// </summary>
        LessThanOrEqual,
        /// <summary>
        /// 유틸리티 상태 저장의 값이 초과인지를 비교합니다.
        /// </summary>
        GreaterThan,
        /// <summary>
        /// 유틸리티 상태 저장의 값이 이상인지를 비교합니다.
        /// </summary>
        GreaterThanOrEqual
    }
}

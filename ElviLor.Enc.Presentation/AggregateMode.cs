namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 유틸리티 상태 저장의 집계방식을 정의한 값입니다.
    /// </summary>
    public enum AggregateMode {
        /// <summary>
        /// 유틸리티 상태 저장의 합계입니다.
        /// </summary>
        Sum,
        /// <summary>
        /// 유틸리티 상태 저장의 평균입니다.
        /// </summary>
        Average,
        /// <summary>
        /// 유틸리티 상태 저장의 최소값입니다.
        /// </summary>
        Min,
        /// <summary>
        /// 유틸리티 상태 저장의 최대값입니다.
        /// </summary>
        Max,
        /// <summary>
        /// 유틸리티 상태 저장의 개수입니다.
        /// </summary>
        Count
    }
}

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 유틸리티 상태 저장의 콘텐츠 상태를 정의한 값입니다.
    /// </summary>
    public enum ContentState {
        /// <summary>
        /// 유틸리티 상태 저장의 정상 콘텐츠를 표시하는 상태입니다.
        /// </summary>
        Content,
        /// <summary>
        /// 유틸리티 상태 저장의 로딩 상태입니다.
        /// </summary>
        Loading,
        /// <summary>
        /// 유틸리티 상태 저장의 비어 있는 상태입니다.
        /// </summary>
        Empty,
        /// <summary>
        /// 유틸리티 상태 저장의 오류 상태입니다.
        /// </summary>
        Error
    }
}

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 모듈 초기화 상태입니다.
    /// </summary>
    public enum ModuleState {
        /// <summary>
        /// 초기화 전 상태입니다.
        /// </summary>
        NotInitialized,
        /// <summary>
        /// 초기화 진행 중 상태입니다.
        /// </summary>
        Initializing,
        /// <summary>
        /// 초기화 완료 상태입니다.
        /// </summary>
        Initialized,
        /// <summary>
        /// 초기화 실패 상태입니다.
        /// </summary>
        Failed
    }
}

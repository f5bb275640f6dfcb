namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 모듈 초기화 시점입니다.
    /// </summary>
    public enum ModuleInitializationMode {
        /// <summary>
        /// 의존성이 충족되면 초기화합니다.
        /// </summary>
        WhenAvailable,
        /// <summary>
        /// 명시적으로 요청할 때 초기화합니다.
        /// </summary>
        OnDemand
    }
}

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 관찰 대상 값에 대한 트리거 적용 방식을 지정합니다.
    /// </summary>
    public enum ValueTriggerMode {
        /// <summary>
        /// 대상 값이 true 로 전환될 때 트리거를 적용합니다.
        /// </summary>
        OnTrue,
        /// <summary>
        /// 대상 값이 false 로 전환될 때 트리거를 적용합니다.
        /// </summary>
        OnFalse,
        /// <summary>
        /// 대상 값 변경마다 트리거를 적용합니다.
        /// </summary>
        OnChange
    }
}

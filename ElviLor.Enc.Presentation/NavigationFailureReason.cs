namespace ElviLor.Enc.Presentation
{
    /// <summary>
    /// 내비게이션 요청이 실패하거나 연기된 이유를 구분합니다.
    /// </summary>
    /// <seealso cref="NavigationDiagnosticsEventArgs"/>
    public enum NavigationFailureReason
    {
        /// <summary>
        /// None is zero, so a default-initialised value means no failure.
        /// </summary>
        None = 0,

        ZoneNotFound,

        ZoneTypeInvalid,

        RouteNotFound,

        ViewModelResolveFailed,

        ViewModelInvalid,

        Cancelled,

        /// <summary>
        /// Deferred marks a postponed request rather than a failure.
        /// </summary>
        Deferred
    }
}

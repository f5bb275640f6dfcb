namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 네비게이션 경로의 뷰 캐시 방식입니다.
    /// </summary>
    public enum ViewCacheMode {
        /// <summary>
        /// 이동할 때마다 뷰를 새로 만듭니다.
        /// </summary>
        None,
        /// <summary>
        /// 경로마다 만든 뷰를 유지해 다시 씁니다.
        /// </summary>
        Cached
    }
}

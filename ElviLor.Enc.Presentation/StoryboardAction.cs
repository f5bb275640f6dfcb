namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// Storyboard 에 대한 작동을 지정합니다.
    /// </summary>
    public enum StoryboardAction {
        /// <summary>
        /// 대상 작동을 지정하지 않습니다.
        /// </summary>
        None,
        /// <summary>
        /// 대상 Storyboard 를 시작합니다.
        /// </summary>
        Begin,
        /// <summary>
        /// 대상 Storyboard 를 종료합니다.
        /// </summary>
        Stop,
        /// <summary>
        /// 대상 Storyboard 를 일시정지합니다.
        /// </summary>
        Pause,
        /// <summary>
        /// 대상 Storyboard 를 재개합니다.
        /// </summary>
        Resume
    }
}

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 이벤트 인수를 명령 매개변수로 바꾸는 변환기의 계약입니다.
    /// </summary>
    public interface IEventArgsConverter {
        /// <summary>
        /// 이벤트 인수를 변환합니다.
        /// </summary>
        /// <param name="value">이벤트 인수입니다.</param>
        /// <param name="parameter">변환 매개변수입니다.</param>
        object? Convert(object? value, object? parameter);
    }
}

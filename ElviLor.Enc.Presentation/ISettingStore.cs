namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 유틸리티 상태 저장의 설정 저장소 계약입니다.
    /// </summary>
    public interface ISettingStore {
        /// <summary>
        /// 유틸리티 상태 저장의 설정 값을 반환합니다.
        /// </summary>
        /// <typeparam name="T">유틸리티 상태 저장의 설정 값 형식입니다.</typeparam>
        /// <param name="key">유틸리티 상태 저장의 설정 키입니다.</param>
        T GetValue<T>(string key);
        /// <summary>
        /// 유틸리티 상태 저장의 설정 값을 기록합니다.
        /// </summary>
        /// <typeparam name="T">유틸리티 상태 저장의 설정 값 형식입니다.</typeparam>
        /// <param name="key">유틸리티 상태 저장의 설정 키입니다.</param>
        /// <param name="value">유틸리티 상태 저장의 설정 값입니다.</param>
        void SetValue<T>(string key, T value);
    }
}

namespace ElviLor.Enc.Presentation.DependencyInjection.Extensions {
    /// <summary>
    /// 속성 기반 서비스 등록 확장 메서드 모음.
    /// </summary>
    internal sealed class ServiceCollectionAttributeExtensions {
        /// <summary>
        /// 서비스 확장 메서드 모음 생성자.
        /// </summary>
        public ServiceCollectionAttributeExtensions() {
        }
    }
}

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// 네비게이션 매핑을 등록하는 계약입니다.
    /// </summary>
    public interface IMappingRegistry {
        /// <summary>
        /// 매핑을 등록합니다. 같은 경로가 이미 등록되어 있으면 false 를 반환합니다.
        /// </summary>
        /// <param name="configuration">등록할 매핑 구성입니다.</param>
        bool TryRegister(MappingConfiguration configuration);
    }
}

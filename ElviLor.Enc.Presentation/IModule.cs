using System;
using System.Threading.Tasks;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 앱의 기능 모듈. <see cref="ModuleManager"/>가 매핑을 모은 뒤 초기화합니다.
/// </summary>
public interface IModule
{
    /// <summary>
    /// 모듈의 네비게이션 매핑을 등록합니다.
    /// </summary>
    /// <param name="mappings">매핑을 등록할 관리자.</param>
    void RegisterMappings(MappingManager mappings);

    /// <summary>
    /// 매핑 등록 뒤 모듈을 초기화합니다.
    /// </summary>
    /// <param name="provider">앱의 서비스 공급자.</param>
    Task InitializeModule(IServiceProvider provider);
}

using System;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 등록할 네비게이션 매핑 하나의 구성.
/// </summary>
public sealed class MappingConfiguration
{
    public MappingConfiguration(string routeName, string? viewName)
    {
        RouteName = routeName;
        ViewName = viewName;
    }

    /// <summary>경로 이름(경로 키).</summary>
    public string RouteName { get; }

    /// <summary>뷰 이름 — <see cref="TypeProvider"/>에 등록된 뷰 형식 이름.</summary>
    public string? ViewName { get; }

    /// <summary>뷰모델 형식.</summary>
    public Type? ContextType { get; init; }

    /// <summary>뷰 캐시 방식.</summary>
    public ViewCacheMode CacheMode { get; init; }

    /// <summary>표시할 영역 이름.</summary>
    public string? ZoneName { get; init; }

    /// <summary>모듈 초기화 뒤 자동 이동 여부.</summary>
    public bool AutoNavigate { get; init; }

    /// <summary>이동할 때 컨텍스트를 소멸할지 여부.</summary>
    public bool DisposeContext { get; init; }

    /// <summary>등록한 모듈명.</summary>
    public string? ModuleName { get; init; }
}

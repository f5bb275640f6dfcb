using System;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 형식을 네비게이션 경로에 매핑합니다. <see cref="MappingScan"/>이 읽습니다.
/// 뷰모델에 붙이면 ViewName 의 뷰와, 뷰에 붙이면 그 뷰 자신과 묶입니다.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
public sealed class NavigatableAttribute : Attribute
{
    public NavigatableAttribute(string routeName)
    {
        RouteName = routeName;
    }

    /// <summary>경로 이름.</summary>
    public string RouteName { get; }

    /// <summary>뷰 이름 — 뷰에 붙은 경우 비우면 형식 이름.</summary>
    public string? ViewName { get; set; }

    /// <summary>뷰 캐시 방식.</summary>
    public ViewCacheMode CacheMode { get; set; }

    /// <summary>표시할 영역 이름.</summary>
    public string? ZoneName { get; set; }

    /// <summary>모듈 초기화 뒤 영역으로 자동 이동할지 여부.</summary>
    public bool AutoNavigate { get; set; }

    /// <summary>다른 경로로 이동할 때 컨텍스트(뷰모델)를 소멸할지 여부.</summary>
    public bool DisposeContextOnNavigate { get; set; }
}

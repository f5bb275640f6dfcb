using System;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 등록된 네비게이션 경로의 읽기 전용 열람 항목 — 매핑 메타데이터 스냅샷.
/// </summary>
public sealed class NavigationCatalogEntry
{
    /// <summary>등록된 경로 키.</summary>
    public object RouteKey { get; init; }

    /// <summary>열람용 표시명.</summary>
    public string RouteName { get; init; } = string.Empty;

    /// <summary>뷰모델 형식.</summary>
    public Type? ContextType { get; init; }

    /// <summary>매핑의 뷰 이름.</summary>
    public string? ViewName { get; init; }

    /// <summary>매핑이 소속된 영역 — 영역에 묶이지 않은 경로는 null.</summary>
    public string? ZoneName { get; init; }

    /// <summary>등록 시점의 AutoNavigate 플래그.</summary>
    public bool AutoNavigate { get; init; }

    /// <summary>등록한 모듈명.</summary>
    public string? ModuleName { get; init; }
}

using System.Collections.Generic;

namespace ElviLor.Enc.Presentation;

/// <summary>네비게이션 파라미터 묶음.</summary>
public class NavigationParameters : Dictionary<string, object?>
{
    public NavigationParameters()
    {
    }

    public NavigationParameters(string key, object? value)
    {
        // This uses Dictionary.Add, so constructing with a null key throws.
        Add(key, value);
    }

    /// <summary>키의 값을 형식에 맞춰 꺼낸다. 없거나 형식이 다르면 false.</summary>
    public bool TryGetValue<T>(string key, out T? value)
    {
        // A missing key and a value of the wrong type both give false; a stored null also gives
        // false because null is never a T.
        if (base.TryGetValue(key, out var raw) && raw is T typed)
        {
            value = typed;
            return true;
        }
        value = default;
        return false;
    }
}

/// <summary>네비게이션 요청 컨텍스트.</summary>
public class NavigationContext
{
    public NavigationContext(string zoneName, object? routeKey, NavigationParameters? parameters = null)
    {
        ZoneName = zoneName;
        RouteKey = routeKey;
        // Parameters are never null, so handlers can read them without a null check.
        Parameters = parameters ?? new NavigationParameters();
    }

    /// <summary>대상 영역명.</summary>
    public string ZoneName { get; }

    /// <summary>등록된 경로 키.</summary>
    public object? RouteKey { get; }

    /// <summary>파라미터.</summary>
    public NavigationParameters Parameters { get; }
}

/// <summary>선언적 네비게이션의 도착/이탈 훅(Prism INavigationAware 대응).</summary>
public interface INavigationAware
{
    /// <summary>영역의 뷰모델이 된 직후.</summary>
    void OnNavigatedTo(NavigationContext context)
    {
    }

    /// <summary>현재 뷰 이탈 직전 — false를 반환하면 네비게이션을 취소한다.</summary>
    bool OnNavigatingFrom(NavigationContext context) => true;

    /// <summary>현재 뷰를 떠난 직후.</summary>
    void OnNavigatedFrom()
    {
    }
}

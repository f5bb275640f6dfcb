using System;
using Microsoft.Extensions.DependencyInjection;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 앱이 넘겨준 <see cref="IServiceProvider"/>에서 서비스를 찾아 주는 정적 진입점입니다.
/// 앱은 시작 시 <see cref="Initialize"/>로 공급자를 넘깁니다.
/// </summary>
public static class ContainerProvider
{
    private static IServiceProvider? _provider;

    /// <summary>
    /// 앱의 서비스 공급자를 넘깁니다. 이후의 Resolve 는 이 공급자에서 찾습니다.
    /// </summary>
    /// <param name="provider">앱의 서비스 공급자입니다.</param>
    public static void Initialize(IServiceProvider provider)
    {
        ArgumentNullException.ThrowIfNull(provider);
        _provider = provider;
    }

    /// <summary>
    /// 서비스를 찾습니다. 공급자가 없거나 등록되지 않았으면 null 을 돌려주며 예외를 던지지 않습니다.
    /// </summary>
    /// <typeparam name="T">서비스 형식입니다.</typeparam>
    /// <param name="key">null 이 아니면 키가 있는 서비스를 찾습니다.</param>
    public static T? Resolve<T>(object? key = null) where T : class
    {
        var provider = _provider;
        if (provider is null)
        {
            return null;
        }

        try
        {
            return key is null ? provider.GetService<T>() : provider.GetKeyedService<T>(key);
        }
        catch (InvalidOperationException)
        {
            // A provider without keyed services, a disposed provider or a service that cannot be
            // built all count as not registered.
            return null;
        }
    }
}

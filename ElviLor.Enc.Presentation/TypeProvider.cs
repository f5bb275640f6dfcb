using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 뷰 형식을 이름으로 보관합니다. <see cref="MappingManager"/>가 매핑의 ViewName 으로 뷰를 찾습니다.
/// </summary>
public static class TypeProvider
{
    private static readonly ConcurrentDictionary<string, Type> Types = new(StringComparer.Ordinal);

    /// <summary>형식을 그 이름으로 등록합니다. 같은 이름은 나중 것이 이깁니다.</summary>
    public static void RegisterType(Type type)
    {
        ArgumentNullException.ThrowIfNull(type);
        Types[type.Name] = type;
    }

    internal static bool TryGetType(string name, [NotNullWhen(true)] out Type? type)
        => Types.TryGetValue(name, out type);
}

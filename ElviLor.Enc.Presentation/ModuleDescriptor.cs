using System;
using System.Reflection;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 등록된 <see cref="IModule"/> 과 그 메타 정보의 묶음.
/// 모듈에 <see cref="ModuleInfoAttribute"/> 가 없으면 타입 이름을 이름으로,
/// <see cref="ModuleInitializationMode.WhenAvailable"/> 을 초기화 모드로 사용합니다.
/// </summary>
public sealed class ModuleDescriptor
{
    public ModuleDescriptor(IModule module)
    {
        ArgumentNullException.ThrowIfNull(module);

        Module = module;
        ModuleInfoAttribute? info = module.GetType().GetCustomAttribute<ModuleInfoAttribute>();
        // An empty attribute name falls back to the type name as well as a missing attribute.
        Name = string.IsNullOrEmpty(info?.Name) ? module.GetType().Name : info.Name;
        // With the attribute present, an unset mode is the enum's default value, not necessarily
        // WhenAvailable.
        InitializationMode = info?.InitializationMode ?? ModuleInitializationMode.WhenAvailable;
    }

    public string Name { get; }

    public ModuleInitializationMode InitializationMode { get; }

    /// <summary>
    /// Only this assembly changes State, under ModuleManager's lock.
    /// </summary>
    public ModuleState State { get; internal set; }

    public IModule Module { get; }
}

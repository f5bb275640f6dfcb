using System;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 모듈의 이름과 초기화 방식을 지정합니다.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ModuleInfoAttribute : Attribute
{
    /// <summary>
    /// Null or empty means the module's type name is used.
    /// </summary>
    public string? Name { get; init; }

    public ModuleInitializationMode InitializationMode { get; init; }
}

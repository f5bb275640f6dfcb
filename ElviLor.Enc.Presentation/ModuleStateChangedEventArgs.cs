using System;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// <see cref="ModuleManager.ModuleStateChanged"/> 의 이벤트 인자.
/// </summary>
public sealed class ModuleStateChangedEventArgs(ModuleDescriptor descriptor) : EventArgs
{
    /// <summary>
    /// The descriptor is shared, so read State promptly; it may change again.
    /// </summary>
    public ModuleDescriptor Descriptor { get; } = descriptor;
}

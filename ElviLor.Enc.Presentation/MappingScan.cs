/*
 * Registers navigation mappings for exported types that carry NavigatableAttribute. For each such
 * type, it decides whether the type can be a context (it implements INotifyPropertyChanged) or a
 * view (it is a FrameworkElement), registers a view type with TypeProvider once, and builds one
 * MappingConfiguration per attribute for the registry. The return value counts only the
 * configurations TryRegister accepted.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 어셈블리를 리플렉션으로 훑어 [Navigatable] 매핑을 등록한다.
/// Prism의 RegisterViews/AutoWireViewModel을 국소화한 것.
/// </summary>
public static class MappingScan
{
    /// <summary>어셈블리의 [Navigatable] 매핑을 등록한다. 등록한 매핑 수를 반환.</summary>
    /// <param name="assembly">대상 어셈블리.</param>
    /// <param name="registry">매핑을 등록할 레지스트리.</param>
    /// <param name="moduleName">매핑 소유 모듈명 — null이면 어셈블리명.</param>
    public static int ScanAssembly(Assembly assembly, IMappingRegistry registry,
                                   string? moduleName = null)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        ArgumentNullException.ThrowIfNull(registry);

        var count = 0;
        // GetExportedTypes yields only publicly visible types, so non-public attributed types are
        // never scanned.
        foreach (var type in assembly.GetExportedTypes())
        {
            var attributes = type.GetCustomAttributes<NavigatableAttribute>().ToArray();
            if (attributes.Length == 0)
                continue;

            // A type that is both a FrameworkElement and INotifyPropertyChanged becomes its own
            // context type.
            var contextType = typeof(INotifyPropertyChanged).IsAssignableFrom(type) ? type : null;
            var isView = typeof(FrameworkElement).IsAssignableFrom(type);
            if (isView)
                TypeProvider.RegisterType(type);

            foreach (var attribute in attributes)
            {
                var viewName = attribute.ViewName;
                // Only views default an empty view name to the type name; for other types,
                // ViewName stays as the attribute gives it, possibly null.
                if (isView)
                    viewName = string.IsNullOrEmpty(viewName) ? type.Name : viewName;

                var configuration = new MappingConfiguration(attribute.RouteName, viewName)
                {
                    ContextType = contextType,
                    CacheMode = attribute.CacheMode,
                    ZoneName = attribute.ZoneName,
                    AutoNavigate = attribute.AutoNavigate,
                    DisposeContext = attribute.DisposeContextOnNavigate,
                    ModuleName = moduleName ?? assembly.GetName().Name
                };

                // A rejected configuration is not counted. For example, a type with two
                // attributes, one of which is refused, adds 1.
                if (registry.TryRegister(configuration))
                    count++;
            }
        }
        return count;
    }
}

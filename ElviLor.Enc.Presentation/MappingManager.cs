using System;
using System.Collections.Generic;
using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 네비게이션 매핑의 등록처이자 경로 목록(<see cref="INavigationCatalog"/>).
/// 등록된 매핑의 뷰모델 형식마다 뷰를 그리는 DataTemplate 을 만들어 줍니다.
/// </summary>
public sealed class MappingManager : IMappingRegistry, INavigationCatalog
{
    private readonly object _sync = new();
    private readonly Dictionary<string, MappingConfiguration> _mappings = new(StringComparer.Ordinal);
    private readonly List<NavigationCatalogEntry> _routes = [];
    /// <summary>
    /// Mappings registered since the last BuildPending.
    /// </summary>
    private readonly List<MappingConfiguration> _pending = [];

    /// <inheritdoc />
    public event EventHandler? RoutesChanged;

    /// <inheritdoc />
    public IReadOnlyList<NavigationCatalogEntry> Routes
    {
        get
        {
            lock (_sync)
            {
                return _routes.ToArray();
            }
        }
    }

    /// <inheritdoc />
    public bool TryRegister(MappingConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        lock (_sync)
        {
            if (!_mappings.TryAdd(configuration.RouteName, configuration))
            {
                return false;
            }

            _pending.Add(configuration);
            _routes.Add(new NavigationCatalogEntry
            {
                RouteKey = configuration.RouteName,
                RouteName = configuration.RouteName,
                ContextType = configuration.ContextType,
                ViewName = configuration.ViewName,
                ZoneName = configuration.ZoneName,
                AutoNavigate = configuration.AutoNavigate,
                ModuleName = configuration.ModuleName
            });
        }

        RoutesChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// 마지막 호출 뒤 등록된 매핑 가운데 뷰모델 형식과 알려진 뷰가 있는 것마다, 뷰모델 형식을 DataType 으로 하고
    /// 뷰를 그리는 DataTemplate 을 DataTemplateKey 로 담아 돌려줍니다.
    /// </summary>
    public ResourceDictionary BuildPending()
    {
        MappingConfiguration[] pending;
        lock (_sync)
        {
            pending = _pending.ToArray();
            _pending.Clear();
        }

        var dictionary = new ResourceDictionary();
        foreach (var mapping in pending)
        {
            if (mapping.ContextType is null
                || mapping.ViewName is null
                || !TypeProvider.TryGetType(mapping.ViewName, out var viewType))
            {
                continue;
            }

            var template = new DataTemplate(mapping.ContextType)
            {
                VisualTree = new FrameworkElementFactory(viewType)
            };
            template.Seal();
            dictionary[template.DataTemplateKey] = template;
        }

        return dictionary;
    }
}

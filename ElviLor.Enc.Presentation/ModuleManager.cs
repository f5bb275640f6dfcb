/*
 * Keeps the module descriptor list and initializes each module. A module is found by name or
 * added, and then InitializeCoreAsync registers its mappings, merges any newly built resources
 * into the application on the dispatcher, awaits the module's own initialization and
 * auto-navigates its routes. Writes to the list and to descriptor state happen under one lock,
 * while ModuleStateChanged is raised outside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// <see cref="IModule"/> 조회·생명주기 관리 및 앱 기동 시 매핑 수집의 단일 지점.
/// </summary>
public sealed class ModuleManager(
    IServiceProvider provider,
    MappingManager mappingManager,
    List<ModuleDescriptor> descriptors,
    IZoneNavigator zoneNavigator,
    IDispatcherService dispatcherService) : IModuleManager
{
    /// <summary>
    /// Guards the descriptors list and every descriptor's State.
    /// </summary>
    private readonly object _sync = new();

    public event EventHandler<ModuleStateChangedEventArgs>? ModuleStateChanged;

    public IReadOnlyCollection<ModuleDescriptor> Modules
    {
        get
        {
            lock (_sync)
            {
                // Returns a copy, so callers can enumerate it while modules are being added.
                return descriptors.ToArray();
            }
        }
    }

    public Task<bool> InitializeModuleAsync(string moduleName)
    {
        ModuleDescriptor? descriptor;
        lock (_sync)
        {
            // The name match ignores case, so "Orders" and "orders" find the same module; an
            // unknown name completes with false without throwing.
            descriptor = descriptors.FirstOrDefault(d =>
                string.Equals(d.Name, moduleName, StringComparison.OrdinalIgnoreCase));
        }

        return descriptor is null
            ? Task.FromResult(false)
            : InitializeCoreAsync(descriptor);
    }

    public Task<bool> AddModuleAsync(IModule module)
    {
        ArgumentNullException.ThrowIfNull(module);
        ModuleDescriptor descriptor = new(module);
        lock (_sync)
        {
            // The duplicate check and the Add share one lock, so two concurrent adds of the same
            // name can't both get in; a duplicate returns false before any initialization.
            if (descriptors.Any(d => string.Equals(d.Name, descriptor.Name, StringComparison.OrdinalIgnoreCase)))
            {
                return Task.FromResult(false);
            }
            descriptors.Add(descriptor);
        }
        return InitializeCoreAsync(descriptor);
    }

    private async Task<bool> InitializeCoreAsync(ModuleDescriptor descriptor)
    {
        lock (_sync)
        {
            // Check and set happen together under the lock: a call during Initializing returns
            // false, a call after success returns true without repeating work, and any other state
            // starts initialization again.
            if (descriptor.State == ModuleState.Initializing) return false;
            if (descriptor.State == ModuleState.Initialized) return true;
            descriptor.State = ModuleState.Initializing;
        }
        RaiseStateChanged(descriptor);

        try
        {
            descriptor.Module.RegisterMappings(mappingManager);
            ResourceDictionary built = mappingManager.BuildPending();
            // Merged only when something was built, and through the dispatcher because Application
            // resources belong to the UI thread.
            if (built.Count > 0)
                dispatcherService.Invoke(() =>
                    Application.Current?.Resources.MergedDictionaries.Add(built));

            // ConfigureAwait(false) means the rest, including the state events, may run off the UI
            // thread.
            await descriptor.Module.InitializeModule(provider).ConfigureAwait(false);
            lock (_sync)
            {
                descriptor.State = ModuleState.Initialized;
            }
            RaiseStateChanged(descriptor);
        }
        catch (Exception ex)
        {
            // An exception from mapping, merging or InitializeModule marks the module Failed and
            // returns false; because only Initializing and Initialized short-circuit, a later call
            // can retry.
            Trace.TraceError($"[ModuleManager] 모듈 '{descriptor.Name}' 초기화 실패: {ex}");
            lock (_sync)
            {
                descriptor.State = ModuleState.Failed;
            }
            RaiseStateChanged(descriptor);
            return false;
        }

        // Navigation happens only after the state is Initialized and the event has fired, on the
        // UI thread where the navigator runs; a navigation failure does not make the module Failed.
        dispatcherService.Invoke(() => AutoNavigate(descriptor.Name));
        return true;
    }

    private void AutoNavigate(string moduleName)
    {
        foreach (NavigationCatalogEntry route in mappingManager.Routes)
        {
            if (route.AutoNavigate
                && !string.IsNullOrEmpty(route.ZoneName)
                && string.Equals(route.ModuleName, moduleName, StringComparison.OrdinalIgnoreCase))
            {
                // Every matching route navigates, so a module with auto routes into two zones
                // fills both.
                zoneNavigator.Navigate(route.ZoneName, route.RouteKey, null, null, true);
            }
        }
    }

    private void RaiseStateChanged(ModuleDescriptor descriptor)
    {
        ModuleStateChanged?.Invoke(this, new ModuleStateChangedEventArgs(descriptor));
    }

    /// <summary>
    /// Sets Initialized without raising ModuleStateChanged, registering mappings or navigating, so
    /// a later InitializeCoreAsync for this descriptor just returns true.
    /// </summary>
    internal void MarkInitialized(ModuleDescriptor descriptor)
    {
        lock (_sync)
        {
            descriptor.State = ModuleState.Initialized;
        }
    }
}

using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// A behavior whose event wiring follows the element's Loaded and Unloaded: OnLoadedAttach runs
/// when the element is loaded (at once when it already is), OnUnloadedDetach on Unloaded and on
/// detach. The two always come in pairs, so handlers added in one and removed in the other never
/// double.
/// </summary>
public abstract class BehaviorBase<T> : Behavior<T> where T : FrameworkElement
{
    private bool _isLoadedAttached;

    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject.Loaded += OnLoaded;
        AssociatedObject.Unloaded += OnUnloaded;
        if (AssociatedObject.IsLoaded)
            LoadedAttach();
    }

    protected override void OnDetaching()
    {
        AssociatedObject.Loaded -= OnLoaded;
        AssociatedObject.Unloaded -= OnUnloaded;
        UnloadedDetach();
        base.OnDetaching();
    }

    /// <summary>Wires the element once it is loaded.</summary>
    protected abstract void OnLoadedAttach();

    /// <summary>Unwires what <see cref="OnLoadedAttach"/> wired.</summary>
    protected abstract void OnUnloadedDetach();

    private void OnLoaded(object sender, RoutedEventArgs e) => LoadedAttach();

    private void OnUnloaded(object sender, RoutedEventArgs e) => UnloadedDetach();

    private void LoadedAttach()
    {
        // Loaded can be raised again without an Unloaded in between.
        if (_isLoadedAttached)
            return;
        _isLoadedAttached = true;
        OnLoadedAttach();
    }

    private void UnloadedDetach()
    {
        if (!_isLoadedAttached)
            return;
        _isLoadedAttached = false;
        OnUnloadedDetach();
    }
}

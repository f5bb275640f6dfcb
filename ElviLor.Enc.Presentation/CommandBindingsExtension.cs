/*
 * Lets XAML attach a collection of RoutedCommandBinding items to a UIElement. Each item becomes a
 * WPF CommandBinding that forwards Execute and CanExecute for a routed command to an ICommand.
 * When a collection is set, a cached rebuild handler is subscribed to its CollectionChanged and
 * the items are registered. Any later change removes every CommandBinding previously added and
 * registers the current items again. The added bindings are kept in a private list, so
 * unregistering leaves other entries in the element's CommandBindings alone.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;
using CommandBinding = System.Windows.Input.CommandBinding;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// A Freezable so it can be held in a FreezableCollection; CreateInstanceCore is the factory
/// Freezable requires.
/// </summary>
public class RoutedCommandBinding : Freezable
{
    /// <summary>
    /// RoutedCommand is the command being routed to the element, Command is the ICommand that
    /// handles it, and CommandParameter overrides the routed parameter.
    /// </summary>
    public static readonly DependencyProperty RoutedCommandProperty =
        DependencyProperty.Register(nameof(RoutedCommand), typeof(ICommand), typeof(RoutedCommandBinding));

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(RoutedCommandBinding));

    public static readonly DependencyProperty CommandParameterProperty =
        DependencyProperty.Register(nameof(CommandParameter), typeof(object), typeof(RoutedCommandBinding));

    public ICommand RoutedCommand
    {
        get => (ICommand)GetValue(RoutedCommandProperty);
        set => SetValue(RoutedCommandProperty, value);
    }

    public ICommand? Command
    {
        get => (ICommand?)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public object? CommandParameter
    {
        get => GetValue(CommandParameterProperty);
        set => SetValue(CommandParameterProperty, value);
    }

    protected override Freezable CreateInstanceCore()
    {
        return new RoutedCommandBinding();
    }
}

/// <summary>
/// A concrete, typed collection so XAML can create it and add items.
/// </summary>
public sealed class RoutedCommandBindingCollection : FreezableCollection<RoutedCommandBinding>
{
    protected override Freezable CreateInstanceCore()
    {
        return new RoutedCommandBindingCollection();
    }
}

/// <summary>
/// UIElement에 RoutedCommand↔ICommand 브리지를 부착한다.
/// </summary>
public static class CommandBindingsExtension
{
    /// <summary>
    /// GetBindings creates the collection lazily, so XAML can add items to it without declaring it,
    /// and that also triggers OnBindingsChanged. It is registered under another name than its
    /// accessors, so the XAML reader goes through GetBindings instead of reading the null value.
    /// </summary>
    public static readonly DependencyProperty BindingsProperty =
        DependencyProperty.RegisterAttached(
            "ShadowBindings",
            typeof(RoutedCommandBindingCollection),
            typeof(CommandBindingsExtension),
            new PropertyMetadata(null, OnBindingsChanged));

    /// <summary>
    /// Holds exactly the CommandBinding objects this extension added to the element.
    /// </summary>
    private static readonly DependencyProperty RegisteredProperty =
        DependencyProperty.RegisterAttached(
            "Registered",
            typeof(List<CommandBinding>),
            typeof(CommandBindingsExtension));

    /// <summary>
    /// The rebuild handler is cached per element so the same delegate instance that was subscribed
    /// can later be unsubscribed.
    /// </summary>
    private static readonly DependencyProperty RebuildHandlerProperty =
        DependencyProperty.RegisterAttached(
            "RebuildHandler",
            typeof(NotifyCollectionChangedEventHandler),
            typeof(CommandBindingsExtension));

    public static RoutedCommandBindingCollection GetBindings(DependencyObject target)
    {
        if (target.GetValue(BindingsProperty) is not RoutedCommandBindingCollection collection)
        {
            collection = new RoutedCommandBindingCollection();
            target.SetValue(BindingsProperty, collection);
        }

        return collection;
    }

    public static void SetBindings(DependencyObject target, RoutedCommandBindingCollection value)
        => target.SetValue(BindingsProperty, value);

    private static void OnBindingsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element)
        {
            return;
        }

        if (e.OldValue is RoutedCommandBindingCollection oldCollection)
        {
            ((INotifyCollectionChanged)oldCollection).CollectionChanged -= GetRebuildHandler(element);
            // Bindings from the old collection are removed before the new ones are added, so none
            // remain registered twice.
            Unregister(element);
        }

        if (e.NewValue is RoutedCommandBindingCollection newCollection)
        {
            ((INotifyCollectionChanged)newCollection).CollectionChanged += GetRebuildHandler(element);
            Register(element, newCollection);
        }
    }

    private static NotifyCollectionChangedEventHandler GetRebuildHandler(UIElement element)
    {
        // Created once per element and reused for every collection later set on it.
        if (element.GetValue(RebuildHandlerProperty) is not NotifyCollectionChangedEventHandler handler)
        {
            handler = (_, _) =>
            {
                // Every kind of change (add, remove, replace, reset) triggers a full rebuild from
                // the current collection.
                Unregister(element);
                if (element.GetValue(BindingsProperty) is RoutedCommandBindingCollection current)
                {
                    Register(element, current);
                }
            };
            element.SetValue(RebuildHandlerProperty, handler);
        }

        return handler;
    }

    private static void Register(UIElement element, RoutedCommandBindingCollection bindings)
    {
        var registered = new List<CommandBinding>();
        foreach (var binding in bindings)
        {
            // Items without a RoutedCommand add nothing.
            if (binding.RoutedCommand is null) continue;

            var cb = new CommandBinding(binding.RoutedCommand,
                (_, args) =>
                {
                    // The item's own parameter wins; only null falls back to the routed one. For
                    // example, with CommandParameter unset and a source passing "x", the command
                    // gets "x".
                    var parameter = binding.CommandParameter ?? args.Parameter;
                    if (binding.Command?.CanExecute(parameter) == true)
                    {
                        binding.Command.Execute(parameter);
                    }

                    // Marked handled even when Command is null or refuses, so the routed command
                    // stops at this element.
                    args.Handled = true;
                },
                (_, args) =>
                {
                    var parameter = binding.CommandParameter ?? args.Parameter;
                    // A missing Command reports false, which disables the command's sources.
                    args.CanExecute = binding.Command?.CanExecute(parameter) ?? false;
                    args.Handled = true;
                });
            element.CommandBindings.Add(cb);
            registered.Add(cb);
        }

        // Stored even when empty, so Unregister always has the current list.
        element.SetValue(RegisteredProperty, registered);
    }

    private static void Unregister(UIElement element)
    {
        if (element.GetValue(RegisteredProperty) is not List<CommandBinding> registered)
        {
            return;
        }

        foreach (var binding in registered)
        {
            // Removal is by reference to the stored objects, so bindings added by other code are
            // kept.
            element.CommandBindings.Remove(binding);
        }

        element.ClearValue(RegisteredProperty);
    }
}

// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package, which is not served here: only what
// ElviLor.Enc.Presentation uses, written from its callers.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>An action that a trigger invokes; attached to the trigger's element.</summary>
public abstract class TriggerAction : Freezable, IAttachedObject
{
    protected DependencyObject AssociatedObject { get; private set; }

    DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
    }

    public void Detach()
    {
        AssociatedObject = null;
    }

    internal void CallInvoke(object parameter) => Invoke(parameter);

    /// <summary>Does the action's work.</summary>
    protected abstract void Invoke(object parameter);

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
}

/// <summary>
/// An action on a target: the element set as <see cref="TargetObject"/>, else the element the
/// action is attached to.
/// </summary>
public abstract class TargetedTriggerAction<T> : TriggerAction where T : class
{
    public static readonly DependencyProperty TargetObjectProperty =
        DependencyProperty.Register(nameof(TargetObject), typeof(object), typeof(TargetedTriggerAction<T>),
            new PropertyMetadata(null));

    public object TargetObject
    {
        get => GetValue(TargetObjectProperty);
        set => SetValue(TargetObjectProperty, value);
    }

    protected T Target => TargetObject as T ?? AssociatedObject as T;
}

// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package, which is not served here: only what
// ElviLor.Enc.Presentation uses, written from its callers.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// Adds behaviour to the element it is attached to. A Freezable, so a behavior can be cloned and
/// its bindings see the element's data context.
/// </summary>
public abstract class Behavior : Freezable, IAttachedObject
{
    private readonly Type _associatedType;

    internal Behavior(Type associatedType)
    {
        _associatedType = associatedType;
    }

    protected DependencyObject AssociatedObject { get; private set; }

    DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        if (dependencyObject == AssociatedObject)
            return;
        if (AssociatedObject != null)
            throw new InvalidOperationException("A behavior can be attached to one element only.");
        if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            throw new InvalidOperationException($"{GetType().Name} can only be attached to a {_associatedType.Name}.");

        AssociatedObject = dependencyObject;
        if (dependencyObject != null)
            OnAttached();
    }

    public void Detach()
    {
        if (AssociatedObject == null)
            return;
        OnDetaching();
        AssociatedObject = null;
    }

    /// <summary>Called after the behavior is attached to <see cref="AssociatedObject"/>.</summary>
    protected virtual void OnAttached()
    {
    }

    /// <summary>Called before the behavior is detached from <see cref="AssociatedObject"/>.</summary>
    protected virtual void OnDetaching()
    {
    }

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
}

/// <summary>A behavior for elements of type <typeparamref name="T"/>.</summary>
public abstract class Behavior<T> : Behavior where T : DependencyObject
{
    protected Behavior() : base(typeof(T))
    {
    }

    protected new T AssociatedObject => (T)base.AssociatedObject;
}

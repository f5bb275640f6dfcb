// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package, which is not served here: only what
// ElviLor.Enc.Presentation uses, written from its callers.
using System;
using System.Windows;
using System.Windows.Markup;

namespace Microsoft.Xaml.Behaviors;

/// <summary>Runs its <see cref="Actions"/> when the trigger decides to.</summary>
[ContentProperty("Actions")]
public abstract class TriggerBase : Freezable, IAttachedObject
{
    private static readonly DependencyPropertyKey ActionsPropertyKey =
        DependencyProperty.RegisterReadOnly("Actions", typeof(TriggerActionCollection), typeof(TriggerBase),
            new PropertyMetadata(null));

    public static readonly DependencyProperty ActionsProperty = ActionsPropertyKey.DependencyProperty;

    private readonly Type _associatedType;

    internal TriggerBase(Type associatedType)
    {
        _associatedType = associatedType;
        // Held as a property value, so the actions' bindings see the element's data context.
        SetValue(ActionsPropertyKey, new TriggerActionCollection());
    }

    public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsProperty);

    protected DependencyObject AssociatedObject { get; private set; }

    DependencyObject IAttachedObject.AssociatedObject => AssociatedObject;

    public void Attach(DependencyObject dependencyObject)
    {
        if (dependencyObject == AssociatedObject)
            return;
        if (AssociatedObject != null)
            throw new InvalidOperationException("A trigger can be attached to one element only.");
        if (dependencyObject != null && !_associatedType.IsInstanceOfType(dependencyObject))
            throw new InvalidOperationException($"{GetType().Name} can only be attached to a {_associatedType.Name}.");

        AssociatedObject = dependencyObject;
        if (dependencyObject == null)
            return;
        Actions.Attach(dependencyObject);
        OnAttached();
    }

    public void Detach()
    {
        if (AssociatedObject == null)
            return;
        OnDetaching();
        Actions.Detach();
        AssociatedObject = null;
    }

    /// <summary>Invokes every action with <paramref name="parameter"/>.</summary>
    protected void InvokeActions(object parameter)
    {
        foreach (TriggerAction action in Actions)
            action.CallInvoke(parameter);
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }

    protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
}

/// <summary>A trigger for elements of type <typeparamref name="T"/>.</summary>
public abstract class TriggerBase<T> : TriggerBase where T : DependencyObject
{
    protected TriggerBase() : base(typeof(T))
    {
    }

    protected new T AssociatedObject => (T)base.AssociatedObject;
}

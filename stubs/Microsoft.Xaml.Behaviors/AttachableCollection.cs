// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package, which is not served here: only what
// ElviLor.Enc.Presentation uses, written from its callers.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>An object that can be attached to one element at a time.</summary>
public interface IAttachedObject
{
    DependencyObject AssociatedObject { get; }

    void Attach(DependencyObject dependencyObject);

    void Detach();
}

/// <summary>
/// A collection that attaches its items to the element it is attached to: an item added later is
/// attached at once, an item removed is detached.
/// </summary>
public abstract class AttachableCollection<T> : FreezableCollection<T>, IAttachedObject
    where T : DependencyObject, IAttachedObject
{
    /// <summary>The items as last seen, since a Clear reports no old items.</summary>
    private readonly List<T> _snapshot = new();

    protected AttachableCollection()
    {
        ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
    }

    public DependencyObject AssociatedObject { get; private set; }

    public void Attach(DependencyObject dependencyObject)
    {
        AssociatedObject = dependencyObject;
        foreach (T item in this)
            item.Attach(dependencyObject);
    }

    public void Detach()
    {
        foreach (T item in this)
            item.Detach();
        AssociatedObject = null;
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (AssociatedObject != null)
        {
            foreach (T removed in _snapshot.Except(this).ToList())
                removed.Detach();
            foreach (T added in this.Except(_snapshot).ToList())
                added.Attach(AssociatedObject);
        }

        _snapshot.Clear();
        _snapshot.AddRange(this);
    }
}

/// <summary>The behaviors of one element (<see cref="Interaction.GetBehaviors"/>).</summary>
public sealed class BehaviorCollection : AttachableCollection<Behavior>
{
    protected override Freezable CreateInstanceCore() => new BehaviorCollection();
}

/// <summary>The triggers of one element (<see cref="Interaction.GetTriggers"/>).</summary>
public sealed class TriggerCollection : AttachableCollection<TriggerBase>
{
    protected override Freezable CreateInstanceCore() => new TriggerCollection();
}

/// <summary>The actions of one trigger (<see cref="TriggerBase.Actions"/>).</summary>
public sealed class TriggerActionCollection : AttachableCollection<TriggerAction>
{
    protected override Freezable CreateInstanceCore() => new TriggerActionCollection();
}

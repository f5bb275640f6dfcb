using System.Collections.Generic;
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>The collection type carried by the <see cref="StyleBehaviors.BehaviorsProperty"/>
/// attached property: a freezable collection of behaviors that can be declared
/// in a style setter.</summary>
public sealed class StyleBehaviorCollection : FreezableCollection<Behavior>
{
    /// <summary>
    /// Freezable cloning needs this type, otherwise a clone of the collection would not be a
    /// StyleBehaviorCollection.
    /// </summary>
    protected override Freezable CreateInstanceCore()
    {
        return new StyleBehaviorCollection();
    }
}

/// <summary>
/// Makes behaviors (<see cref="Microsoft.Xaml.Behaviors.Behavior"/>)
/// style-settable: each element the style reaches gets its own clones of the
/// behaviors in the collection, added to its <c>Interaction.Behaviors</c>.
/// </summary>
/// <remarks>
/// Clones added for an earlier value are removed before the new value's clones
/// are attached, so assigning the property again does not accumulate copies.
/// </remarks>
public static class StyleBehaviors
{
    public static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached(
            "Behaviors",
            typeof(StyleBehaviorCollection),
            typeof(StyleBehaviors),
            new PropertyMetadata(null, OnBehaviorsChanged));

    public static void SetBehaviors(DependencyObject target, StyleBehaviorCollection value) =>
        target.SetValue(BehaviorsProperty, value);

    public static StyleBehaviorCollection GetBehaviors(DependencyObject target) =>
        (StyleBehaviorCollection)target.GetValue(BehaviorsProperty);

    /// <summary>
    /// Private per-element record of the clones this class added, so only those are removed and
    /// hand-added behaviors stay.
    /// </summary>
    private static readonly DependencyProperty AttachedClonesProperty =
        DependencyProperty.RegisterAttached(
            "AttachedClones",
            typeof(List<Behavior>),
            typeof(StyleBehaviors));

    private static void OnBehaviorsChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        BehaviorCollection existing = Interaction.GetBehaviors(target);

        // Clear out whatever an earlier value attached, so the element does not
        // end up with a second, third, ... copy of the same behaviors.
        if (target.GetValue(AttachedClonesProperty) is List<Behavior> previousClones)
        {
            foreach (Behavior clone in previousClones)
                existing.Remove(clone);
            target.ClearValue(AttachedClonesProperty);
        }

        // A null or empty value only removes the earlier clones.
        if (e.NewValue is not StyleBehaviorCollection source || source.Count == 0)
            return;

        var clones = new List<Behavior>(source.Count);
        foreach (Behavior template in source)
        {
            // A behavior attaches to one element only; a style shares one collection across many
            // elements, so each gets its own clone.
            var clone = (Behavior)template.Clone();
            clones.Add(clone);
            existing.Add(clone);
        }

        target.SetValue(AttachedClonesProperty, clones);
    }
}

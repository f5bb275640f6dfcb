// Stand-in for the Microsoft.Xaml.Behaviors.Wpf package, which is not served here: only what
// ElviLor.Enc.Presentation uses, written from its callers.
using System.Windows;

namespace Microsoft.Xaml.Behaviors;

/// <summary>
/// The attached Behaviors and Triggers collections. Their getters create the collection on first
/// use, so XAML adds to it through GetBehaviors and GetTriggers.
/// </summary>
public static class Interaction
{
    private static readonly DependencyProperty BehaviorsProperty =
        DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
            new PropertyMetadata(null, OnCollectionChanged));

    private static readonly DependencyProperty TriggersProperty =
        DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction),
            new PropertyMetadata(null, OnCollectionChanged));

    public static BehaviorCollection GetBehaviors(DependencyObject obj)
    {
        if (obj.GetValue(BehaviorsProperty) is not BehaviorCollection behaviors)
        {
            behaviors = new BehaviorCollection();
            obj.SetValue(BehaviorsProperty, behaviors);
        }

        return behaviors;
    }

    public static TriggerCollection GetTriggers(DependencyObject obj)
    {
        if (obj.GetValue(TriggersProperty) is not TriggerCollection triggers)
        {
            triggers = new TriggerCollection();
            obj.SetValue(TriggersProperty, triggers);
        }

        return triggers;
    }

    private static void OnCollectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        (e.OldValue as IAttachedObject)?.Detach();
        (e.NewValue as IAttachedObject)?.Attach(obj);
    }
}

using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Starts, stops, pauses or resumes a storyboard when a
/// <see cref="DataTriggerCommandBehavior"/>-style comparison flips — the
/// animation-aware sibling of that behavior.
/// </summary>
/// <remarks>
/// A frozen storyboard (for example one taken from a shared resource) is
/// cloned, so the behavior controls a copy of its own.
/// </remarks>
public class StoryboardTriggerBehavior : Behavior<FrameworkElement>
{
    /// <summary>
    /// Sentinel so an explicit null Value still counts as set.
    /// </summary>
    private static readonly object Unset = new();

    private Storyboard _controllable;
    private bool _lastResult;
    /// <summary>
    /// False until the first evaluation, so the first result always applies an action, even a false
    /// one.
    /// </summary>
    private bool _hasResult;

    /// <summary>The value being watched.</summary>
    public static readonly DependencyProperty BindingProperty =
        DependencyProperty.Register(nameof(Binding), typeof(object), typeof(StoryboardTriggerBehavior),
            new PropertyMetadata(null, OnStateChanged));

    /// <summary>Relational operator applied between <see cref="Binding"/> and <see cref="Value"/>.</summary>
    public static readonly DependencyProperty ComparisonProperty =
        DependencyProperty.Register(nameof(Comparison), typeof(ComparisonCondition), typeof(StoryboardTriggerBehavior),
            new PropertyMetadata(ComparisonCondition.Equal, OnStateChanged));

    /// <summary>Literal compared against. While unset, the behavior does nothing.</summary>
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(object), typeof(StoryboardTriggerBehavior),
            new PropertyMetadata(Unset, OnStateChanged));

    /// <summary>The storyboard to control.</summary>
    public static readonly DependencyProperty StoryboardProperty =
        DependencyProperty.Register(nameof(Storyboard), typeof(Storyboard), typeof(StoryboardTriggerBehavior),
            new PropertyMetadata(null, OnStoryboardChanged));

    /// <summary>What to do with <see cref="Storyboard"/> while the comparison holds. Defaults to <see cref="StoryboardAction.Begin"/>.</summary>
    public static readonly DependencyProperty TrueActionProperty =
        DependencyProperty.Register(nameof(TrueAction), typeof(StoryboardAction), typeof(StoryboardTriggerBehavior),
            new PropertyMetadata(StoryboardAction.Begin));

    /// <summary>What to do with <see cref="Storyboard"/> while the comparison does not hold. Defaults to <see cref="StoryboardAction.Stop"/>.</summary>
    public static readonly DependencyProperty FalseActionProperty =
        DependencyProperty.Register(nameof(FalseAction), typeof(StoryboardAction), typeof(StoryboardTriggerBehavior),
            new PropertyMetadata(StoryboardAction.Stop));

    /// <summary>Runs once when the storyboard plays to the end naturally.</summary>
    public static readonly DependencyProperty CompletedCommandProperty =
        DependencyProperty.Register(nameof(CompletedCommand), typeof(ICommand), typeof(StoryboardTriggerBehavior),
            new PropertyMetadata(null));

    /// <summary>The value being watched.</summary>
    public object Binding
    {
        get { return GetValue(BindingProperty); }
        set { SetValue(BindingProperty, value); }
    }

    /// <summary>Relational operator applied between <see cref="Binding"/> and <see cref="Value"/>.</summary>
    public ComparisonCondition Comparison
    {
        get { return (ComparisonCondition)GetValue(ComparisonProperty); }
        set { SetValue(ComparisonProperty, value); }
    }

    /// <summary>Literal compared against. While unset, the behavior does nothing.</summary>
    public object Value
    {
        get { return GetValue(ValueProperty); }
        set { SetValue(ValueProperty, value); }
    }

    /// <summary>The storyboard to control.</summary>
    public Storyboard Storyboard
    {
        get { return (Storyboard)GetValue(StoryboardProperty); }
        set { SetValue(StoryboardProperty, value); }
    }

    /// <summary>What to do with <see cref="Storyboard"/> while the comparison holds.</summary>
    public StoryboardAction TrueAction
    {
        get { return (StoryboardAction)GetValue(TrueActionProperty); }
        set { SetValue(TrueActionProperty, value); }
    }

    /// <summary>What to do with <see cref="Storyboard"/> while the comparison does not hold.</summary>
    public StoryboardAction FalseAction
    {
        get { return (StoryboardAction)GetValue(FalseActionProperty); }
        set { SetValue(FalseActionProperty, value); }
    }

    /// <summary>Runs once when the storyboard plays to the end naturally.</summary>
    public ICommand CompletedCommand
    {
        get { return (ICommand)GetValue(CompletedCommandProperty); }
        set { SetValue(CompletedCommandProperty, value); }
    }

    private static void OnStoryboardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        StoryboardTriggerBehavior behavior = (StoryboardTriggerBehavior)d;
        // The previous storyboard no longer runs CompletedCommand, nor keeps animating the element.
        if (behavior._controllable != null)
        {
            behavior._controllable.Completed -= behavior.OnStoryboardCompleted;
            if (behavior.AssociatedObject != null)
                behavior._controllable.Stop(behavior.AssociatedObject);
        }
        // A frozen storyboard cannot be begun as controllable or subscribed to, so a private clone
        // is used.
        behavior._controllable = e.NewValue is Storyboard sb
            ? (sb.IsFrozen ? sb.Clone() : sb)
            : null;

        if (behavior._controllable != null)
            behavior._controllable.Completed += behavior.OnStoryboardCompleted;
    }

    /// <summary>
    /// Runs with a null parameter whenever the controlled storyboard completes.
    /// </summary>
    private void OnStoryboardCompleted(object sender, EventArgs e)
    {
        ICommand command = CompletedCommand;
        if (command != null && command.CanExecute(null))
            command.Execute(null);
    }

    private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((StoryboardTriggerBehavior)d).Evaluate();
    }

    private void Evaluate()
    {
        object literal = Value;
        if (literal == Unset)
            return;

        bool result = DataTriggerCommandBehavior.Compare(Binding, literal, Comparison);

        // Act on the comparison turning true, and on turning false — but not on
        // every notification that leaves it unchanged, which would restart the
        // storyboard.
        if (_hasResult && result == _lastResult)
            return;

        _hasResult = true;
        _lastResult = result;
        Apply(result ? TrueAction : FalseAction);
    }

    private void Apply(StoryboardAction action)
    {
        Storyboard sb = _controllable;
        FrameworkElement target = AssociatedObject;
        // None is a no-op; so is any action while detached or without a storyboard, though the
        // result is still recorded.
        if (sb == null || target == null || action == StoryboardAction.None)
            return;

        switch (action)
        {
            case StoryboardAction.Begin:
                // Controllable begin is required, otherwise the later Stop, Pause and Resume on
                // this target have no effect.
                sb.Begin(target, isControllable: true);
                break;
            case StoryboardAction.Stop:
                sb.Stop(target);
                break;
            case StoryboardAction.Pause:
                sb.Pause(target);
                break;
            case StoryboardAction.Resume:
                sb.Resume(target);
                break;
        }
    }

    /// <summary>
    /// Bindings can evaluate before attachment, when Apply does nothing; the recorded state is
    /// replayed here.
    /// </summary>
    protected override void OnAttached()
    {
        base.OnAttached();
        // OnDetaching unsubscribed; removing first keeps a single subscription.
        if (_controllable != null)
        {
            _controllable.Completed -= OnStoryboardCompleted;
            _controllable.Completed += OnStoryboardCompleted;
        }

        // Establish the initial state, once a result has been seen.
        if (_hasResult)
            Apply(_lastResult ? TrueAction : FalseAction);
    }

    protected override void OnDetaching()
    {
        // Stop our clock, so it does not keep animating a detached element, and let a completion
        // after detaching run nothing.
        if (_controllable != null)
            _controllable.Completed -= OnStoryboardCompleted;
        if (_controllable != null && AssociatedObject != null)
            _controllable.Stop(AssociatedObject);

        base.OnDetaching();
    }
}

/*
 * Fades FrameworkElement opacity through attached properties, and runs a command when a Timeline
 * completes. FadeInOnLoad fades from 0 to 1 once the element is loaded. IsVisible shows or
 * collapses the element with a fade in or out. VisibilityFade restarts a fade-in from 0 whenever
 * the observed Visibility reports Visible. CompletedCommand applies to a Timeline rather than an
 * element. Every fade goes through FadeTo, which reads the element's Easing and replaces whatever
 * animation is currently driving Opacity.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// Lightweight fade animations for controls.
/// </summary>
public static class Animate
{
    /// <summary>
    /// The default Duration.Automatic has no TimeSpan, so leaving the property unset or setting
    /// Automatic starts no fade.
    /// </summary>
    public static readonly DependencyProperty FadeInOnLoadProperty =
        DependencyProperty.RegisterAttached(
            "FadeInOnLoad",
            typeof(Duration),
            typeof(Animate),
            new PropertyMetadata(Duration.Automatic, OnFadeInOnLoadChanged));

    /// <summary>
    /// Nullable so that the default null differs from false; a change back to null is ignored by
    /// the callback and leaves visibility and opacity as they are.
    /// </summary>
    public static readonly DependencyProperty IsVisibleProperty =
        DependencyProperty.RegisterAttached(
            "IsVisible",
            typeof(bool?),
            typeof(Animate),
            new PropertyMetadata(null, OnIsVisibleChanged));

    /// <summary>
    /// Read only by the IsVisible fades; the 200 ms default matches the fallback FadeTo uses for
    /// durations without a TimeSpan.
    /// </summary>
    public static readonly DependencyProperty FadeDurationProperty =
        DependencyProperty.RegisterAttached(
            "FadeDuration",
            typeof(Duration),
            typeof(Animate),
            new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(200))));

    /// <summary>
    /// Like FadeInOnLoad, only a Duration with a TimeSpan installs the Visibility observer.
    /// </summary>
    public static readonly DependencyProperty VisibilityFadeProperty =
        DependencyProperty.RegisterAttached(
            "VisibilityFade",
            typeof(Duration),
            typeof(Animate),
            new PropertyMetadata(Duration.Automatic, OnVisibilityFadeChanged));

    /// <summary>
    /// Registered without metadata, so the default is null, which leaves each DoubleAnimation
    /// linear.
    /// </summary>
    public static readonly DependencyProperty EasingProperty =
        DependencyProperty.RegisterAttached(
            "Easing",
            typeof(IEasingFunction),
            typeof(Animate));

    /// <summary>
    /// Meant to be set on a Timeline; on any other object the change callback returns without
    /// subscribing.
    /// </summary>
    public static readonly DependencyProperty CompletedCommandProperty =
        DependencyProperty.RegisterAttached(
            "CompletedCommand",
            typeof(System.Windows.Input.ICommand),
            typeof(Animate),
            new PropertyMetadata(null, OnCompletedCommandChanged));

    /// <summary>
    /// Keeps each element's Visibility observer so the next VisibilityFade change can dispose it
    /// before installing another.
    /// </summary>
    private static readonly DependencyProperty VisibilityObserverProperty =
        DependencyProperty.RegisterAttached(
            "VisibilityObserver",
            typeof(DependencyPropertyObserver),
            typeof(Animate));

    public static void SetFadeInOnLoad(DependencyObject target, Duration value) => target.SetValue(FadeInOnLoadProperty, value);
    public static Duration GetFadeInOnLoad(DependencyObject target) => (Duration)target.GetValue(FadeInOnLoadProperty);

    public static void SetIsVisible(DependencyObject target, bool? value) => target.SetValue(IsVisibleProperty, value);
    public static bool? GetIsVisible(DependencyObject target) => (bool?)target.GetValue(IsVisibleProperty);

    public static void SetFadeDuration(DependencyObject target, Duration value) => target.SetValue(FadeDurationProperty, value);
    public static Duration GetFadeDuration(DependencyObject target) => (Duration)target.GetValue(FadeDurationProperty);

    public static void SetVisibilityFade(DependencyObject target, Duration value) => target.SetValue(VisibilityFadeProperty, value);
    public static Duration GetVisibilityFade(DependencyObject target) => (Duration)target.GetValue(VisibilityFadeProperty);

    public static void SetEasing(DependencyObject target, IEasingFunction value) => target.SetValue(EasingProperty, value);
    public static IEasingFunction GetEasing(DependencyObject target) => (IEasingFunction)target.GetValue(EasingProperty);

    public static void SetCompletedCommand(DependencyObject target, System.Windows.Input.ICommand value) => target.SetValue(CompletedCommandProperty, value);
    public static System.Windows.Input.ICommand GetCompletedCommand(DependencyObject target) => (System.Windows.Input.ICommand)target.GetValue(CompletedCommandProperty);

    private static void OnFadeInOnLoadChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Non-elements, clearing the value, and durations without a TimeSpan (Automatic, Forever)
        // all start nothing.
        if (d is not FrameworkElement element ||
            e.NewValue is not Duration duration ||
            !duration.HasTimeSpan)
        {
            return;
        }

        // An element that is already loaded would not see the fade until some later Loaded event,
        // so the fade starts immediately instead.
        if (element.IsLoaded)
        {
            FadeTo(element, 1, GetFadeInOnLoad(element), fromZero: true);
            return;
        }

        // The handler is static and finds the element through sender, so no closure holds the
        // element.
        element.Loaded += OnFadeInLoaded;
    }

    private static void OnFadeInLoaded(object sender, RoutedEventArgs e)
    {
        var element = (FrameworkElement)sender;
        // Unsubscribing first makes the handler one-shot: the fade runs on the first load after
        // the property is set, not on every reload.
        element.Loaded -= OnFadeInLoaded;
        // The duration is read again at load time, so a value changed between setting and loading
        // is the one used.
        FadeTo(element, 1, GetFadeInOnLoad(element), fromZero: true);
    }

    private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only true or false act; a null new value leaves the element untouched.
        if (d is not FrameworkElement element ||
            e.NewValue is not bool visible)
        {
            return;
        }

        // Before load, no animation is started; the final state is set directly so the first frame
        // already shows the right visibility and opacity. A fade held from before an unload is
        // removed first, or it would keep overriding the local opacity.
        if (!element.IsLoaded)
        {
            element.BeginAnimation(UIElement.OpacityProperty, null);
            element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            element.Opacity = visible ? 1 : 0;
            return;
        }

        var duration = GetFadeDuration(element);
        if (visible)
        {
            // Visibility must be Visible before the fade-in or nothing would show. Without
            // fromZero, the fade continues from the current opacity, e.g. from 0.5 when a fade-out
            // is interrupted halfway.
            element.Visibility = Visibility.Visible;
            FadeTo(element, 1, duration);
        }
        else
        {
            // The element stays laid out and visible while fading to 0 and is collapsed only once
            // the animation completes.
            FadeTo(element, 0, duration, completed: (_, _) =>
            {
                // Read current state to avoid stale captured `visible` value.
                if (GetIsVisible(element) == false)
                {
                    element.Visibility = Visibility.Collapsed;
                }
            });
        }
    }

    private static void OnVisibilityFadeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
        {
            return;
        }

        // Always dispose any prior observer to support clearing the property.
        if (element.GetValue(VisibilityObserverProperty) is DependencyPropertyObserver previousObserver)
        {
            // Changing from one duration to another also lands here, so only one observer per
            // element is ever active.
            previousObserver.Dispose();
            element.ClearValue(VisibilityObserverProperty);
        }

        if (e.NewValue is not Duration duration || !duration.HasTimeSpan)
        {
            return;
        }

        // The fade duration is read inside the callback, and fromZero forces opacity back to 0
        // each time so every reported Visible replays the full fade-in.
        var observer = element.ObserveValue(UIElement.VisibilityProperty, value =>
        {
            // Hidden and Collapsed values do nothing; this property provides no fade-out.
            if (value is Visibility visibility && visibility == Visibility.Visible)
            {
                FadeTo(element, 1, GetVisibilityFade(element), fromZero: true);
            }
        });

        element.SetValue(VisibilityObserverProperty, observer);
    }

    private static void OnCompletedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Timeline timeline)
        {
            return;
        }

        // Changing Completed on a frozen Freezable throws, so a frozen timeline only gets a trace
        // warning and no handler.
        if (timeline.IsFrozen)
        {
            System.Diagnostics.Trace.TraceWarning(
                "[Animate] Timeline이 이미 고정(frozen)되어 CompletedCommand를 연결할 수 없습니다.");
            return;
        }

        // Removing and re-adding the same static handler on a command-to-command change keeps
        // exactly one subscription per timeline.
        if (e.OldValue is System.Windows.Input.ICommand)
        {
            timeline.Completed -= OnTimelineCompleted;
        }

        if (e.NewValue is System.Windows.Input.ICommand)
        {
            timeline.Completed += OnTimelineCompleted;
        }
    }

    private static void OnTimelineCompleted(object? sender, EventArgs e)
    {
        // Completed is raised with the animation Clock as sender, so the command is looked up on
        // the clock's Timeline.
        if (sender is not Clock clock || clock.Timeline is null)
        {
            return;
        }

        var timeline = clock.Timeline;
        // The command is read at completion time, so the current value is used, not the one
        // present when the handler was attached.
        var command = GetCompletedCommand(timeline);
        // The command is executed with a null parameter and only when CanExecute(null) returns
        // true.
        if (command?.CanExecute(parameter: null) == true)
        {
            command.Execute(parameter: null);
        }
    }

    /// <summary>
    /// Builds a new DoubleAnimation on Opacity for each call and starts it with BeginAnimation,
    /// which replaces any running opacity animation. Without fromZero, the animation starts from
    /// the current animated value. HoldEnd keeps the final value after completion, overriding local
    /// Opacity until another animation or a null BeginAnimation removes it. The animation is
    /// returned to the caller.
    /// </summary>
    private static DoubleAnimation FadeTo(
        FrameworkElement element,
        double to,
        Duration duration,
        bool fromZero = false,
        EventHandler? completed = null)
    {
        var animation = new DoubleAnimation
        {
            To = to,
            Duration = duration.HasTimeSpan ? duration : new Duration(TimeSpan.FromMilliseconds(200)),
            EasingFunction = GetEasing(element),
            FillBehavior = FillBehavior.HoldEnd
        };

        if (fromZero)
        {
            animation.From = 0;
        }

        if (completed is not null)
        {
            // IsVisible passes this handler to collapse the element after a fade-out finishes.
            animation.Completed += completed;
        }

        element.BeginAnimation(UIElement.OpacityProperty, animation);
        return animation;
    }
}

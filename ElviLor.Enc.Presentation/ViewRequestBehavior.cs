using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// A trigger that runs its actions when the bound <see cref="ViewRequest"/> is
/// raised, passing the request's payload as the actions' parameter.
/// </summary>
/// <remarks>
/// The view-model raises the request; the view decides through its actions
/// what that means there, without the view-model referencing the view.
/// </remarks>
public class ViewRequestBehavior : TriggerBase<DependencyObject>
{
    /// <summary>
    /// The request to subscribe to — typically an instance property on the
    /// view-model.
    /// </summary>
    public ViewRequest Request
    {
        get { return (ViewRequest)GetValue(RequestProperty); }
        set { SetValue(RequestProperty, value); }
    }

    /// <summary>
    /// The request to subscribe to — typically an instance property on the
    /// view-model.
    /// </summary>
    public static readonly DependencyProperty RequestProperty =
        DependencyProperty.Register(nameof(Request), typeof(ViewRequest), typeof(ViewRequestBehavior),
            new PropertyMetadata(null, OnRequestChanged));

    /// <summary>
    /// Subscribes again when attached after a detach; removing first keeps a single subscription
    /// when Request was set before attaching.
    /// </summary>
    protected override void OnAttached()
    {
        base.OnAttached();
        ViewRequest request = Request;
        if (request != null)
        {
            request.Raised -= OnRaised;
            request.Raised += OnRaised;
        }
    }

    /// <summary>
    /// Unsubscribing here keeps the request from invoking the actions of a detached trigger.
    /// </summary>
    protected override void OnDetaching()
    {
        ViewRequest request = Request;
        if (request != null)
            request.Raised -= OnRaised;
        base.OnDetaching();
    }

    /// <summary>
    /// Moves the subscription from the old request to the new one, so at most one request drives
    /// this trigger.
    /// </summary>
    private static void OnRequestChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var behavior = (ViewRequestBehavior)d;

        if (e.OldValue is ViewRequest oldRequest)
            oldRequest.Raised -= behavior.OnRaised;
        if (e.NewValue is ViewRequest newRequest)
            newRequest.Raised += behavior.OnRaised;
    }

    /// <summary>
    /// The payload becomes the parameter of every action; null when the request was raised without
    /// one.
    /// </summary>
    private void OnRaised(object sender, ViewRequestEventArgs e)
    {
        InvokeActions(e.Payload);
    }
}

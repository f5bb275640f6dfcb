using System;

namespace ElviLor.Enc.Presentation;

/// <summary>The payload carried by a <see cref="ViewRequest"/>.</summary>
public class ViewRequestEventArgs : EventArgs
{
    /// <summary>
    /// Payload may be null.
    /// </summary>
    public ViewRequestEventArgs(object payload) => Payload = payload;

    /// <summary>What the sender attached when raising — often the element being
    /// acted on, or null for a request with no parameter.</summary>
    public object Payload { get; }
}

/// <summary>
/// A request for the view to act, exposed by a view-model as a plain CLR
/// property so the view can bind to it, and raised by the view-model calling
/// <see cref="Raise(object)"/> — see <see cref="ViewRequestBehavior"/>.
/// </summary>
/// <remarks>
/// Subscribers are notified synchronously through the <see cref="Raised"/>
/// event, so neither side names the other's concrete type.
/// </remarks>
public class ViewRequest
{
    /// <summary>Notifies subscribers that this request has been raised.</summary>
    public event EventHandler<ViewRequestEventArgs> Raised;

    /// <summary>Raises the request, optionally carrying a payload (typically the
    /// element the action is <em>about</em>).</summary>
    public void Raise(object payload = null)
    {
        // Synchronous on the raising thread; with no subscribers, nothing happens.
        Raised?.Invoke(this, new ViewRequestEventArgs(payload));
    }
}

/// <summary>A <see cref="ViewRequest"/> whose payload is strongly typed — the
/// common case for a request that is always about one kind of element.</summary>
public class ViewRequest<T> : ViewRequest
{
    /// <summary>Raises the request with a typed payload.</summary>
    public void Raise(T payload) => Raise((object)payload);
}

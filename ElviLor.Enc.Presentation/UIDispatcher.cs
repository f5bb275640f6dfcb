/*
 * Forwards UI-thread work to an IDispatcherService, resolved from ContainerProvider on every call,
 * passing each action, priority, cancellation token and (for the synchronous helpers) timeout
 * unchanged. The class holds no state between calls. The synchronous helpers return whatever the
 * service's Invoke returns, and the asynchronous ones await the service's InvokeAsync.
 */
using System.Windows;
using System.Windows.Threading;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// UI dispatcher에 DispatcherService를 활용할 수 있는 helper-method class입니다.
/// </summary>
public static class UIDispatcher
{
    #region Private Properties...

    private static IDispatcherService GetDispatcher()
    {
        // Looked up again on each call rather than cached, so every helper goes through this
        // resolution first.
        var instance = ContainerProvider.Resolve<IDispatcherService>();
        // A missing registration fails here with ArgumentNullException named "dispatcher", before
        // any action is handed over.
        return instance ?? throw new ArgumentNullException("dispatcher");
    }

    #endregion

    #region 공용 Methods...

    /// <inheritdoc cref="IDispatcherService.Invoke(Action, DispatcherPriority?, CancellationToken?, TimeSpan?)"/>
    public static void InvokeOnUI(Action action
        , DispatcherPriority? priority = null
        , CancellationToken? cancellationToken = null
        , TimeSpan? timeout = null)
    {
        var dispatcher = GetDispatcher();
        dispatcher.Invoke(action
            , priority
            , cancellationToken
            , timeout);
    }

    /// <inheritdoc cref="IDispatcherService.Invoke"/>
    public static TResult InvokeOnUI<TResult>(Func<TResult> action
        , DispatcherPriority? priority = null
        , CancellationToken? cancellationToken = null
        , TimeSpan? timeout = null)
    {
        var dispatcher = GetDispatcher();
        // Null priority, token or timeout are passed through as null, leaving defaults to the
        // service.
        return dispatcher.Invoke(action
            , priority
            , cancellationToken
            , timeout);
    }

    /// <inheritdoc cref="IDispatcherService.InvokeAsync(Action, DispatcherPriority?, CancellationToken?)"/>
    public static async Task InvokeOnUIAsync(Action action
        , DispatcherPriority? priority = null
        , CancellationToken? cancellationToken = null)
    {
        var dispatcher = GetDispatcher();
        // The returned task completes once the action has run, and carries its failure.
        await dispatcher.InvokeAsync(action
            , priority
            , cancellationToken);
    }

    /// <summary>IDispatcherService의 InvokeAsync 메소드를 호출하는 helper 메소드입니다.</summary>
    public static async Task<TResult> InvokeOnUIAsync<TResult>(Func<TResult> action
        , DispatcherPriority? priority = null
        , CancellationToken? cancellationToken = null)
    {
        var dispatcher = GetDispatcher();
        // Awaiting lets a failure from the service's task surface to the caller of this helper.
        return await dispatcher.InvokeAsync(action
            , priority
            , cancellationToken);
    }

    #endregion
}

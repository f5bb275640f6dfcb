/*
 * Exposes one event that carries the details of a zone navigation.
 */
namespace ElviLor.Enc.Presentation {
    using System;

    public interface INavigationEvents {
        event EventHandler<ZoneNavigatedEventArgs>? Navigated;
    }
}

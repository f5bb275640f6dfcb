/*
 * Creates view models with ActivatorUtilities when the container yields a service provider,
 * otherwise with Activator using only the given arguments.
 */
using System;

using Microsoft.Extensions.DependencyInjection;

namespace ElviLor.Enc.Presentation {
    public static class ViewModelFactory {
        public static T Create<T>(params object[] parameters) where T : class {
            var services = ContainerProvider.Resolve<IServiceProvider>();
            if (services is null) {
                return (T)Activator.CreateInstance(typeof(T), parameters)!;
            }
            // The supplied parameters fill the constructor slots they fit, and services resolve
            // the rest.
            return ActivatorUtilities.CreateInstance<T>(services, parameters);
        }
    }
}

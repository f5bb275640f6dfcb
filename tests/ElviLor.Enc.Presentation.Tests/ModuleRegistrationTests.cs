/*
 * Checks that AddDescribedServices scans an assembly for ServiceDescription classes and registers
 * them by service type, lifetime, priority and the constructor marked ServiceConstructor. Also
 * checks that MappingManager keeps each route key once and raises RoutesChanged only for new
 * routes.
 */
using ElviLor.Enc.Presentation.DependencyInjection.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace ElviLor.Enc.Presentation.Tests;

public class ModuleRegistrationTests
{
    public interface IGreeter
    {
    }

    /// <summary>
    /// No lifetime is given, and the test expects Transient. With priorities 1 and 5, PoliteGreeter
    /// is registered first and LoudGreeter last, so the container's last-registration rule resolves
    /// LoudGreeter.
    /// </summary>
    [ServiceDescription(typeof(IGreeter), 5)]
    public sealed class LoudGreeter : IGreeter
    {
    }

    [ServiceDescription(typeof(IGreeter), ServiceLifetime.Singleton, 1)]
    public sealed class PoliteGreeter : IGreeter
    {
    }

    /// <summary>
    /// No service type is given, so Clock is registered as itself, with the Scoped lifetime.
    /// </summary>
    [ServiceDescription(ServiceLifetime.Scoped)]
    public sealed class Clock
    {
    }

    [ServiceDescription]
    public sealed class Report
    {
        /// <summary>
        /// Marks the empty constructor, so Report gets no Clock even though a Clock is registered.
        /// </summary>
        [ServiceConstructor]
        public Report()
        {
        }

        public Report(Clock clock) => Clock = clock;

        public Clock? Clock { get; }
    }

    [Fact]
    public void DescribedClassesAreRegisteredByTypeLifetimePriorityAndMarkedConstructor()
    {
        var services = new ServiceCollection().AddDescribedServices(typeof(ModuleRegistrationTests).Assembly);

        Assert.Equal(
            [(typeof(PoliteGreeter), ServiceLifetime.Singleton), (typeof(LoudGreeter), ServiceLifetime.Transient)],
            services.Where(d => d.ServiceType == typeof(IGreeter)).Select(d => (d.ImplementationType, d.Lifetime)));
        Assert.Equal(ServiceLifetime.Scoped, services.Single(d => d.ServiceType == typeof(Clock)).Lifetime);

        using var provider = services.BuildServiceProvider();
        Assert.IsType<LoudGreeter>(provider.GetRequiredService<IGreeter>());
        // The container alone would take the widest constructor it can fill.
        Assert.Null(provider.GetRequiredService<Report>().Clock);
    }

    [Fact]
    public void MappingManagerListsEachRouteOnceAndRaisesRoutesChanged()
    {
        var mappings = new MappingManager();
        var changes = 0;
        mappings.RoutesChanged += (_, _) => changes++;

        Assert.True(mappings.TryRegister(new MappingConfiguration("Home", "HomeView")
        {
            ContextType = typeof(Clock), ZoneName = "Main", AutoNavigate = true, ModuleName = "Core"
        }));
        // A duplicate route key is refused and raises no event, which is why the count is 2 and
        // not 3.
        Assert.False(mappings.TryRegister(new MappingConfiguration("Home", "OtherView")));
        // A null view name is still accepted as a route.
        Assert.True(mappings.TryRegister(new MappingConfiguration("Settings", null)));

        Assert.Equal(2, changes);
        Assert.Equal(["Home", "Settings"], mappings.Routes.Select(r => r.RouteKey));
        var home = mappings.Routes[0];
        Assert.Equal(("HomeView", typeof(Clock), "Main", true, "Core"),
            (home.ViewName, home.ContextType, home.ZoneName, home.AutoNavigate, home.ModuleName));
    }
}

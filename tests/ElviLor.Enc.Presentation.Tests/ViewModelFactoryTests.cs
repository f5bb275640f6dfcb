/*
 * Tests ViewModelFactory.Create against the process-wide provider in ContainerProvider. With a
 * provider that supplies services, services fill the constructor parameters the arguments leave
 * open; with one that resolves nothing, the arguments alone must match a constructor.
 */
using Microsoft.Extensions.DependencyInjection;

namespace ElviLor.Enc.Presentation.Tests;

/// <summary>
/// ContainerProvider is process-wide, so every test that hands it a provider runs in this collection.
/// </summary>
[CollectionDefinition(nameof(ContainerProvider), DisableParallelization = true)]
public class ContainerProviderCollection
{
}

/// <summary>
/// Each test replaces the shared provider, so these tests must not run in parallel with others that
/// do the same.
/// </summary>
[Collection(nameof(ContainerProvider))]
public class ViewModelFactoryTests
{
    public sealed class Clock
    {
    }

    public sealed class ReportViewModel(Clock clock, string title)
    {
        public Clock Clock { get; } = clock;
        public string Title { get; } = title;
    }

    public sealed class TitleViewModel(string title)
    {
        public string Title { get; } = title;
    }

    /// <summary>
    /// Returns null for every type, standing for a provider that resolves no services.
    /// </summary>
    private sealed class NoServices : IServiceProvider
    {
        public object? GetService(Type serviceType) => null;
    }

    [Fact]
    public void WithProviderServicesFillWhatTheParametersLeave()
    {
        var clock = new Clock();
        ContainerProvider.Initialize(new ServiceCollection().AddSingleton(clock).BuildServiceProvider());

        // "Daily" fills the title parameter, and the Clock comes from the container.
        var viewModel = ViewModelFactory.Create<ReportViewModel>("Daily");

        Assert.Same(clock, viewModel.Clock);
        Assert.Equal("Daily", viewModel.Title);
    }

    [Fact]
    public void WithoutProviderParametersMustMatchAConstructor()
    {
        ContainerProvider.Initialize(new NoServices());

        Assert.Equal("Daily", ViewModelFactory.Create<TitleViewModel>("Daily").Title);
        // No service supplies the Clock parameter, so no constructor fits the one string argument.
        Assert.ThrowsAny<MissingMethodException>(() => ViewModelFactory.Create<ReportViewModel>("Daily"));
    }
}

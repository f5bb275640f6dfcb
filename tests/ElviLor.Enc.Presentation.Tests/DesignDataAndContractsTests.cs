/*
 * Checks how DesignData fills writable properties with sample values, and when TryCreateDialog
 * returns null or rethrows. It also checks that ViewRequest hands its payload to subscribers, and
 * that NavigationParameters gives values only when they are present and of the asked type. The
 * nested types are fixtures that cover scalar, enum, list, collection and nested object
 * properties.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ElviLor.Enc.Presentation.Tests;

public class DesignDataAndContractsTests
{
    public enum Kind { First, Second, Third }

    public sealed class Child
    {
        public string? Name { get; set; }
        public Child? Next { get; set; }
    }

    public sealed class Order
    {
        public string? Title { get; set; }
        public int Count { get; set; }
        public bool Urgent { get; set; }
        public double Price { get; set; }
        public Kind Kind { get; set; }
        public List<string>? Tags { get; set; }
        /// <summary>
        /// A get-only collection: the test expects Create to fill it in place, giving three items.
        /// </summary>
        public ObservableCollection<Child> Lines { get; } = new();
        public Child? Customer { get; set; }
        public string Code => "fixed";
    }

    [Fact]
    public void CreateFillsEachWritablePropertyByItsTypeAndSequence()
    {
        var order = DesignData.Create<Order>();

        // Strings get the property's own name. The number, bool and enum values are the ones
        // expected from each property's type and place in declaration order.
        Assert.Equal(("Title", 2, true, 4.5, Kind.Third), (order.Title, order.Count, order.Urgent, order.Price, order.Kind));
        // A null string list is created and given three numbered entries.
        Assert.Equal(["항목 1", "항목 2", "항목 3"], order.Tags);
        Assert.Equal(3, order.Lines.Count);
        Assert.Equal("Name", order.Lines[0].Name);
        Assert.Equal("Name", order.Customer!.Name);
        // The depth runs out one level down.
        Assert.Equal("Name", order.Customer.Next!.Name);
        Assert.Null(order.Customer.Next.Next);
    }

    [Fact]
    public void FillWithNoDepthLeavesComplexPropertiesAndCollectionsEmpty()
    {
        var order = new Order();
        // With depth 0, simple properties are still filled. Nested objects stay null, and
        // collections are created or kept but left empty, as Tags shows going from null to an
        // empty list.
        DesignData.Fill(order, depth: 0);

        Assert.Equal("Title", order.Title);
        Assert.Null(order.Customer);
        Assert.Empty(order.Lines);
        Assert.Empty(order.Tags!);
    }

    private sealed class Popup : IPopupContext
    {
    }

    /// <summary>
    /// Returns a popup, or throws the exception it was built with, so the test can see which
    /// exceptions TryCreateDialog turns into null.
    /// </summary>
    private sealed class Dialogs(Exception? failure) : IDialogService
    {
        public IPopupContext CreateDialog(INotifyPropertyChanged viewModel, PopupOption options)
            => failure is null ? new Popup() : throw failure;
    }

    private sealed class ViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The accessors are empty; only the type is needed as the dialog's view model.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged { add { } remove { } }
    }

    [Fact]
    public void TryCreateDialogOpensOrReturnsNullForMissingArgumentsAndUnregisteredHosts()
    {
        var options = new PopupOption { HostType = "Editor" };

        Assert.IsType<Popup>(new Dialogs(null).TryCreateDialog(new ViewModel(), options));
        // An ArgumentException from the service, such as an unregistered host, becomes null. The
        // InvalidOperationException case below is rethrown.
        Assert.Null(new Dialogs(new ArgumentException("not registered")).TryCreateDialog(new ViewModel(), options));
        // A null service, view model or options each give null instead of throwing.
        Assert.Null(((IDialogService)null!).TryCreateDialog(new ViewModel(), options));
        Assert.Null(new Dialogs(null).TryCreateDialog(null!, options));
        Assert.Null(new Dialogs(null).TryCreateDialog(new ViewModel(), null!));
        Assert.Throws<InvalidOperationException>(() =>
            new Dialogs(new InvalidOperationException()).TryCreateDialog(new ViewModel(), options));
    }

    [Fact]
    public void ViewRequestHandsItsPayloadToSubscribers()
    {
        var request = new ViewRequest<string>();
        // Raising with no subscriber neither throws nor is replayed to the handler added
        // afterwards.
        request.Raise("no one listens");
        var payloads = new List<object?>();
        request.Raised += (_, e) => payloads.Add(e.Payload);

        request.Raise("row 3");
        ((ViewRequest)request).Raise();

        // The untyped Raise delivers a null payload.
        Assert.Equal(["row 3", null], payloads);
    }

    [Fact]
    public void NavigationParametersGiveOnlyPresentValuesOfTheAskedType()
    {
        // A key whose value is null counts as absent for TryGetValue.
        var parameters = new NavigationParameters("id", 42) { ["name"] = null };

        Assert.True(parameters.TryGetValue<int>("id", out var id));
        Assert.Equal(42, id);
        // A present value of another type fails rather than being converted.
        Assert.False(parameters.TryGetValue<string>("id", out _));
        Assert.False(parameters.TryGetValue<string>("name", out _));
        Assert.False(parameters.TryGetValue<int>("missing", out _));
        Assert.Empty(new NavigationContext("Main", "Home").Parameters);
    }
}

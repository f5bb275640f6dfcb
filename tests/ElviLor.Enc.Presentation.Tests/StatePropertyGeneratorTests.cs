/*
 * Runs StatePropertyGenerator through GeneratorHarness on small sources and checks the generated
 * members, text and diagnostics. It covers an observable owner, a plain owner with warning
 * ENCST002, a class that is not partial (ENCST001), a property named like its field (ENCST003),
 * and generic nested owners.
 */
using Microsoft.CodeAnalysis;

namespace ElviLor.Enc.Presentation.Tests;

public class StatePropertyGeneratorTests
{
    [Fact]
    public void ObservableOwnerGetsStatePropertyUpdaterAndHooksThroughItsContainer()
    {
        var (output, diagnostics, generated) = GeneratorHarness.Run("""
            using ElviLor.Enc.Presentation;
            namespace Demo;
            public partial class CounterViewModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
            {
                [StateProperty(Notifies = new[] { "Total" }, NotifiesCommands = new[] { "SaveCommand" }, Broadcast = true, Validate = true)]
                private int _count;
                public CommunityToolkit.Mvvm.Input.IRelayCommand? SaveCommand { get; set; }
                public void Increment() => SetCount(v => v + 1);
                partial void OnCountChanged(int oldValue, int newValue) { }
            }
            """);

        // Both the generator's diagnostics and the compiler's errors must be empty, so the
        // generated code compiles together with the user's partial method.
        Assert.Empty(diagnostics);
        Assert.Empty(GeneratorHarness.Errors(output));
        var type = output.GetTypeByMetadataName("Demo.CounterViewModel")!;
        // The field _count yields Count as State<int> and SetCount as StateUpdater<int>; Increment
        // shows the updater accepts a function of the old value.
        Assert.Equal("ElviLor.Enc.Presentation.State<int>", ((IPropertySymbol)type.GetMembers("Count").Single()).Type.ToDisplayString());
        Assert.Equal("ElviLor.Enc.Presentation.StateUpdater<int>", ((IPropertySymbol)type.GetMembers("SetCount").Single()).Type.ToDisplayString());
        // The generator declares OnCountChanging, while the source implements OnCountChanged
        // itself.
        Assert.Single(type.GetMembers("OnCountChanging"));
        // An observable owner passes itself to StateHooks.UseState as the owner.
        Assert.Contains("StateHooks.UseState(this, _count, \"Count\"", generated);
        Assert.Contains("__s.Notifies(\"Total\");", generated);
        Assert.Contains("__s.NotifiesCommand(() => SaveCommand);", generated);
        Assert.Contains("__s.Broadcast();", generated);
        Assert.Contains("__s.Validate();", generated);
        // New values are written back to the field.
        Assert.Contains("_count = __new;", generated);
    }

    [Fact]
    public void PlainOwnerGetsOwnerlessStateAndWarnsThatOwnerOptionsAreIgnored()
    {
        var (output, diagnostics, generated) = GeneratorHarness.Run("""
            using ElviLor.Enc.Presentation;
            public partial class Settings
            {
                [StateProperty(Name = "Title", Notifies = new[] { "Other" }, NotifiesCommands = new[] { "Apply" })]
                private readonly string m_caption = "";
                public CommunityToolkit.Mvvm.Input.IRelayCommand? Apply { get; set; }
            }
            """);

        // Notifies needs an observable owner, so it is dropped with the single warning ENCST002,
        // while NotifiesCommand is still generated.
        var warning = Assert.Single(diagnostics);
        Assert.Equal("ENCST002", warning.Id);
        Assert.Empty(GeneratorHarness.Errors(output));
        // Name sets the property name, so m_caption yields Title.
        Assert.Single(output.GetTypeByMetadataName("Settings")!.GetMembers("Title"));
        Assert.Contains("State.Create(m_caption, \"Title\"", generated);
        Assert.Contains("__s.NotifiesCommand(() => Apply);", generated);
        Assert.DoesNotContain("Notifies(\"Other\")", generated);
        // A readonly field is not written back.
        Assert.DoesNotContain("m_caption = __new", generated);
    }

    [Fact]
    public void ClassThatIsNotPartialIsReportedAndGetsNothing()
    {
        var (_, diagnostics, generated) = GeneratorHarness.Run("""
            public class Plain
            {
                [ElviLor.Enc.Presentation.StateProperty] private int _count;
            }
            """);

        Assert.Equal("ENCST001", Assert.Single(diagnostics).Id);
        // Only the diagnostic is produced; no code is generated.
        Assert.Empty(generated);
    }

    [Fact]
    public void PropertyNameEqualToFieldNameIsReportedAndGetsNothing()
    {
        var (_, diagnostics, generated) = GeneratorHarness.Run("""
            public partial class Clash
            {
                [ElviLor.Enc.Presentation.StateProperty(Name = "Value")] private int Value;
            }
            """);

        // A property named like its field could not coexist with it, so it is reported and nothing
        // is generated.
        Assert.Equal("ENCST003", Assert.Single(diagnostics).Id);
        Assert.Empty(generated);
    }

    [Fact]
    public void GenericOwnerGetsCompilingMembersWithItsTypeParameters()
    {
        var (output, diagnostics, generated) = GeneratorHarness.Run("""
            using ElviLor.Enc.Presentation;
            namespace Demo;
            public partial class Outer<TKey>
            {
                public partial class Box<TItem, TOther> : System.ComponentModel.INotifyPropertyChanged
                {
                    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
                    [StateProperty] private TItem? _item;
                    [StateProperty] private System.Collections.Generic.Dictionary<TKey, TOther>? _map;
                }
            }
            """);

        Assert.Empty(diagnostics);
        Assert.Empty(GeneratorHarness.Errors(output));
        // The generated partial repeats the owner's type parameters.
        Assert.Contains("partial class Box<TItem, TOther>", generated);
        // The metadata name marks generic arity with a backtick and the nesting with a plus sign.
        var box = output.GetTypeByMetadataName("Demo.Outer`1+Box`2")!;
        // The TItem? annotation carries into State<TItem?>.
        Assert.Equal("ElviLor.Enc.Presentation.State<TItem?>", ((IPropertySymbol)box.GetMembers("Item").Single()).Type.ToDisplayString());
        // SetMap's type uses the outer TKey, and the empty error list shows it resolves, which C#
        // allows only if the generated Box sits inside a partial Outer<TKey>.
        Assert.Single(box.GetMembers("SetMap"));
    }
}

/*
 * Tests rule-based validation: ValidatableObject runs a property's rules when its setter changes
 * the value and reports the errors through INotifyDataErrorInfo. ValidationEngine also validates
 * every ruled property at once, accepts and clears errors set by hand, and keeps only the newest
 * async result for a property.
 */
using System.ComponentModel;

namespace ElviLor.Enc.Presentation.Tests;

public class ValidationTests
{
    /// <summary>
    /// Registers one rule per property in its constructor; each rule returns an error message, or
    /// null when the value is valid.
    /// </summary>
    public sealed class Account : ValidatableObject
    {
        private string _name = "";
        private int _age;

        public Account()
        {
            Validation.AddRule(nameof(Name), value => string.IsNullOrEmpty((string?)value) ? "required" : null);
            // The cast assumes the value arrives as a boxed int.
            Validation.AddRule(nameof(Age), value => (int)value! < 0 ? "negative" : null);
        }

        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public int Age { get => _age; set => SetProperty(ref _age, value); }
    }

    [Fact]
    public void PropertyChangeValidatesItsRulesAndRaisesErrorsChanged()
    {
        var account = new Account();
        var changed = new List<string?>();
        ((INotifyDataErrorInfo)account).ErrorsChanged += (_, e) => changed.Add(e.PropertyName);

        account.Age = -1;
        Assert.True(account.HasErrors);
        Assert.Equal(["negative"], account.GetErrors(nameof(Account.Age)).Cast<string>());

        account.Age = 5;
        Assert.False(account.HasErrors);
        // One ErrorsChanged event is raised when the error appears at -1 and one when it clears at
        // 5.
        Assert.Equal(["Age", "Age"], changed);
    }

    [Fact]
    public async Task ValidateAllChecksEveryRuledPropertyAndManualErrorsComeAndGo()
    {
        // Name keeps its empty default, so both rules fail; Order is used because the test does
        // not rely on the order in which errors come back.
        var account = new Account { Age = -2 };

        Assert.False(await account.Validation.ValidateAllAsync());
        Assert.Equal(["negative", "required"], account.GetErrors(null).Cast<string>().Order());

        account.Validation.ClearErrors();
        Assert.False(account.HasErrors);
        account.Validation.SetError(nameof(Account.Name), "taken");
        Assert.Equal(["taken"], account.GetErrors(nameof(Account.Name)).Cast<string>());
        account.Validation.ClearErrors(nameof(Account.Name));
        Assert.False(account.HasErrors);
        // An empty message is rejected rather than stored as an error.
        Assert.Throws<ArgumentException>(() => account.Validation.SetError(nameof(Account.Name), ""));
    }

    [Fact]
    public async Task OlderRunThatFinishesLastDoesNotOverwriteTheNewerResult()
    {
        var slow = new TaskCompletionSource<string?>();
        // The rule keeps the "old" run pending until the test completes it, while any other value
        // passes at once.
        var engine = new ValidationEngine(new object())
            .AddRule(new DelegateValidationRule("Code", (value, _) => (string?)value == "old" ? slow.Task : Task.FromResult<string?>(null)));

        var older = engine.ValidatePropertyAsync("Code", "old");
        Assert.True(await engine.ValidatePropertyAsync("Code", "new"));
        slow.SetResult("bad");

        // The older run finishes last with "bad"; it reports failure, but the newer valid result
        // is kept, so the engine shows no errors.
        Assert.False(await older);
        Assert.False(engine.HasErrors);
    }
}

/*
 * Checks that ChangeTracker, attached to an observable object, keeps the set of properties that
 * differ from a snapshot. IsDirty is raised only when that set turns empty or non-empty, and
 * ChangedProperties is raised on every change to the set. AcceptChanges moves the snapshot to the
 * current values, and RevertChanges writes the snapshot back.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElviLor.Enc.Presentation.Tests;

public class ChangeTrackerTests
{
    public sealed class Person : ObservableObject
    {
        private string _name = "Ann";
        private int _age = 30;

        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public int Age { get => _age; set => SetProperty(ref _age, value); }
    }

    [Fact]
    public void ChangedPropertiesIsAnnouncedOnEveryChangeOfTheSetAndIsDirtyOnlyWhenItFlips()
    {
        var person = new Person();
        using var tracker = ChangeTracker.Attach(person);
        var raised = new List<string?>();
        tracker.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        person.Name = "Bob";
        Assert.Equal(["IsDirty", "ChangedProperties"], raised);

        raised.Clear();
        // Age now differs, then Name returns to its snapshot value. The set changes twice but
        // never becomes empty, so only ChangedProperties is raised.
        person.Age = 31;
        person.Name = "Ann";
        Assert.Equal(["ChangedProperties", "ChangedProperties"], raised);
        Assert.Equal(["Age"], tracker.ChangedProperties);
        Assert.True(tracker.IsDirty);

        raised.Clear();
        // Putting back the last differing value empties the set, so IsDirty flips to false and is
        // raised again.
        person.Age = 30;
        Assert.Equal(["IsDirty", "ChangedProperties"], raised);
        Assert.False(tracker.IsDirty);
    }

    [Fact]
    public void AcceptKeepsTheNewValuesAndRevertRestoresTheSnapshot()
    {
        var person = new Person();
        using var tracker = ChangeTracker.Attach(person);

        person.Name = "Bob";
        tracker.AcceptChanges();
        Assert.False(tracker.IsDirty);

        person.Name = "Cid";
        person.Age = 40;
        // Revert restores the accepted values, Bob and 30, not the values the tracker first saw.
        tracker.RevertChanges();
        Assert.Equal(("Bob", 30), (person.Name, person.Age));
        Assert.Empty(tracker.ChangedProperties);
    }
}

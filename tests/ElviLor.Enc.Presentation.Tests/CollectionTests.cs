/*
 * Checks that BulkObservableCollection raises one Reset for each AddRange, each ReplaceAll and
 * each outermost bulk scope. Also checks the IList Update extension, which makes a list hold
 * exactly the given items.
 */
using System.Collections.Specialized;

namespace ElviLor.Enc.Presentation.Tests;

public class CollectionTests
{
    [Fact]
    public void AddRangeAndReplaceAllRaiseOneResetPerBatch()
    {
        var items = new BulkObservableCollection<int> { 1 };
        var actions = new List<NotifyCollectionChangedAction>();
        items.CollectionChanged += (_, e) => actions.Add(e.Action);

        items.AddRange([2, 3]);
        items.ReplaceAll([7, 8, 9]);
        using (items.BeginBulkUpdate())
        {
            // The inner scope raises nothing when it closes; only the outer scope's disposal
            // raises the batch's single Reset, for three Resets in all.
            using (items.BeginBulkUpdate())
                items.Add(10);
            items.RemoveAt(0);
        }
        // A scope that changes nothing raises nothing.
        items.BeginBulkUpdate().Dispose();

        Assert.Equal([NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset], actions);
        // Trace: 1 becomes 1,2,3, then is replaced by 7,8,9, gets 10, and loses its first item,
        // leaving 8,9,10.
        Assert.Equal([8, 9, 10], items);
    }

    [Fact]
    public void UpdateBringsTheListToTheGivenItems()
    {
        IList<int> list = new List<int> { 1, 2, 3, 4, 5 };

        list.Update(new List<int> { 9, 8 });
        Assert.Equal([9, 8], list);
        list.Update(new[] { 1, 2, 3 });
        Assert.Equal([1, 2, 3], list);
        // A null source clears the list.
        list.Update((int[]?)null);
        Assert.Empty(list);
    }
}

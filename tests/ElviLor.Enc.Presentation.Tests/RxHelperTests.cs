/*
 * Checks the reactive helpers WhenPropertyChanged, SubscribeSafe, SelectLatestAsync and
 * BindToCollection. Tests that wait for asynchronous output poll with WaitUntil instead of
 * sleeping for a fixed time. Bindings use ImmediateScheduler and a 200 ms buffer, so items pushed
 * together form one batch.
 */
using System.Collections.Specialized;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElviLor.Enc.Presentation.Tests;

public class RxHelperTests
{
    public sealed class Person : ObservableObject
    {
        private string _name = "Ann";
        private int _age;

        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public int Age { get => _age; set => SetProperty(ref _age, value); }
        /// <summary>
        /// An empty property name stands for all properties; the test expects WhenPropertyChanged
        /// to treat it as a change of Name too.
        /// </summary>
        public void RaiseAll() => OnPropertyChanged(string.Empty);
    }

    [Fact]
    public void WhenPropertyChangedEmitsThatPropertyWithOrWithoutTheCurrentValue()
    {
        var person = new Person();
        var withCurrent = new List<string>();
        var changesOnly = new List<string>();
        // By default the current value is emitted on subscribe.
        using var a = person.WhenPropertyChanged(p => p.Name).Subscribe(withCurrent.Add);
        using var b = person.WhenPropertyChanged(p => p.Name, emitCurrent: false).Subscribe(changesOnly.Add);

        person.Name = "Bob";
        person.Age = 3;
        person.RaiseAll();

        // Ann comes on subscribe, Bob on the change, and Bob again for the all-properties notice;
        // the Age change is filtered out.
        Assert.Equal(["Ann", "Bob", "Bob"], withCurrent);
        Assert.Equal(["Bob", "Bob"], changesOnly);
        // Only a direct property of the source is accepted; a chained access such as Name.Length
        // throws.
        Assert.Throws<ArgumentException>(() => person.WhenPropertyChanged(p => p.Name.Length));
    }

    [Fact]
    public void SubscribeSafeKeepsTheSubscriptionWhenTheHandlerThrows()
    {
        var source = new Subject<int>();
        var seen = new List<int>();
        using var cts = new CancellationTokenSource();
        // This handler throws on 1, yet the subscription lives on and still receives 2.
        using var subscription = source.SubscribeSafe(v => { seen.Add(v); if (v == 1) throw new InvalidOperationException(); });
        // The token ends this subscription, so after cancellation it records nothing.
        source.SubscribeSafe(v => { seen.Add(-v); if (v == 1) throw new InvalidOperationException(); }, cts.Token);

        source.OnNext(1);
        cts.Cancel();
        source.OnNext(2);
        subscription.Dispose();
        source.OnNext(3);

        // Trace: 1 and -1 from the first push, then 2 only from the handler not yet cancelled, and
        // nothing after disposal.
        Assert.Equal([1, -1, 2], seen);
    }

    [Fact]
    public async Task SelectLatestAsyncCancelsTheOlderRunAndDropsItsResult()
    {
        var source = new Subject<int>();
        var runs = new Dictionary<int, (TaskCompletionSource<string> Result, CancellationToken Token)>();
        var results = new List<string>();
        using var subscription = source
            .SelectLatestAsync((int input, CancellationToken token) =>
            {
                // Continuations run asynchronously, so SetResult does not run the subscriber's
                // code inline on the test thread.
                var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                runs[input] = (tcs, token);
                return tcs.Task;
            })
            .Subscribe(results.Add);

        source.OnNext(1);
        source.OnNext(2);
        // Input 2 arriving cancels the token handed to the run for input 1.
        Assert.True(runs[1].Token.IsCancellationRequested);
        // Completing the cancelled run must produce no output; only the run for 2 counts.
        runs[1].Result.SetResult("one");
        runs[2].Result.SetResult("two");

        await WaitUntil(() => results.Count > 0);
        // The extra wait gives a late "one" time to arrive, so its absence in the result means
        // something.
        await Task.Delay(50);
        Assert.Equal(["two"], results);
    }

    [Fact]
    public async Task BindToCollectionAddsEachBufferedBatchAtOnce()
    {
        var source = new Subject<int>();
        var target = new BulkObservableCollection<int>();
        var notifications = new List<NotifyCollectionChangedAction>();
        target.CollectionChanged += (_, e) => notifications.Add(e.Action);

        // Three pushes inside one buffer interval reach the target as one batch, so it raises a
        // single Reset.
        using var binding = source.BindToCollection(target, Options<int>());
        source.OnNext(1);
        source.OnNext(2);
        source.OnNext(3);

        await WaitUntil(() => target.Count == 3);
        Assert.Equal([NotifyCollectionChangedAction.Reset], notifications);
    }

    [Fact]
    public async Task BindToCollectionTrimsPlainListsConflatesKeysAndLeavesLimitedCollectionsToTheirCapacity()
    {
        var source = new Subject<(string Key, int Value)>();
        var trimmed = new List<(string, int)>();
        var conflated = new List<(string, int)>();
        var limited = new LimitedObservableCollection<(string, int)>(2);
        var limitedConflated = new LimitedObservableCollection<(string, int)>(2);
        var options = Options<(string Key, int Value)>();
        // MaxItems 1 is shared by the plain list and the limited collection; the conflating
        // options set no MaxItems.
        options.MaxItems = 1;

        using (source.BindToCollection(trimmed, options))
        using (source.BindToCollection(limited, options))
        using (source.BindToCollection(conflated, Conflating()))
        using (source.BindToCollection(limitedConflated, Conflating()))
        {
            source.OnNext(("a", 1));
            source.OnNext(("b", 2));
            source.OnNext(("a", 3));
            source.OnNext(("c", 4));
            source.OnNext(("b", 5));
            await WaitUntil(() => new ICollection<(string, int)>[] { trimmed, conflated, limited, limitedConflated }.All(list => list.Contains(("b", 5))));
        }

        // The plain list is cut to its last item.
        Assert.Equal([("b", 5)], trimmed);
        // The limited collection keeps its own capacity of 2 instead of MaxItems 1, leaving the
        // last two items.
        Assert.Equal([("c", 4), ("b", 5)], limited);
        // Trace: a3 replaces a1 in place, b5 replaces b2 in place, and c4 is appended, giving a3,
        // b5, c4.
        Assert.Equal([("a", 3), ("b", 5), ("c", 4)], conflated);
        // The capacity dropped the oldest item, and a key after it still replaces its own item.
        Assert.Equal([("b", 5), ("c", 4)], limitedConflated);

        CollectionBindOptions<(string Key, int Value)> Conflating() => new()
        {
            Scheduler = ImmediateScheduler.Instance, BufferInterval = options.BufferInterval, ConflateKeySelector = item => item.Key
        };
    }

    private static CollectionBindOptions<T> Options<T>()
        => new() { Scheduler = ImmediateScheduler.Instance, BufferInterval = TimeSpan.FromMilliseconds(200) };

    private static async Task WaitUntil(Func<bool> condition)
    {
        // Polls up to 250 times at 20 ms, about five seconds, then asserts, so a condition that
        // never holds fails the test instead of hanging it.
        for (var i = 0; i < 250 && !condition(); i++)
            await Task.Delay(20);
        Assert.True(condition());
    }
}

/*
 * Checks that SerialTaskQueue runs enqueued task factories one at a time in order, each caller
 * getting its own result or failure. Also checks that KeyedSerialTaskQueue keeps that order only
 * within a key.
 */
namespace ElviLor.Enc.Presentation.Tests;

public class SerialTaskQueueTests
{
    [Fact]
    public async Task ItemsRunOneAfterAnotherInOrderAndAFailureDoesNotStopTheNext()
    {
        var queue = new SerialTaskQueue();
        var log = new List<int>();
        var gate = new TaskCompletionSource();

        var first = queue.Enqueue(async () => { await gate.Task; log.Add(1); });
        var failing = queue.Enqueue(() => Task.FromException(new InvalidOperationException()));
        var third = queue.Enqueue(() => { log.Add(3); return Task.FromResult(3); });

        // The gate holds the first item, so after a short wait nothing has run and the third item
        // is still queued behind it.
        await Task.Delay(20);
        Assert.Empty(log);
        gate.SetResult();

        // The third result arrives even though the item before it failed.
        Assert.Equal(3, await third);
        await first;
        await Assert.ThrowsAsync<InvalidOperationException>(() => failing);
        Assert.Equal([1, 3], log);
    }

    [Fact]
    public async Task SeparateKeysRunApart()
    {
        var queue = new KeyedSerialTaskQueue<string>();
        var blocked = new TaskCompletionSource();

        var a = queue.Enqueue("a", () => blocked.Task);
        var afterA = queue.Enqueue("a", () => Task.FromResult("a2"));
        // Key b finishes while key a's first item is still blocked.
        Assert.Equal("b", await queue.Enqueue("b", () => Task.FromResult("b")));

        Assert.False(afterA.IsCompleted);
        blocked.SetResult();
        Assert.Equal("a2", await afterA);
        await a;
    }
}

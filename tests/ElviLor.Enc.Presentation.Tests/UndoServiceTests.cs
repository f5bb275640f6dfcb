/*
 * Exercises UndoService through property edits, nested batches, tracked collection changes, a
 * history limit and a failing unit, checking the values and the CanUndo and CanRedo flags after
 * each step. Each test builds its own service, so no history carries over between tests.
 */
using System.Collections.ObjectModel;

namespace ElviLor.Enc.Presentation.Tests;

public class UndoServiceTests
{
    [Fact]
    public void PushUndoRedoMoveTheValueAndTheFlags()
    {
        var undo = new UndoService();
        var value = 0;
        // The push records the old value 0 and the new value 1 through the setter, and the test
        // assigns 1 itself afterwards, so the first undo has a real change to reverse.
        undo.PushProperty(v => value = v, 0, 1);
        value = 1;

        Assert.True(undo.CanUndo);
        undo.Undo();
        Assert.Equal(0, value);
        Assert.False(undo.CanUndo);
        Assert.True(undo.CanRedo);
        undo.Redo();
        Assert.Equal(1, value);

        undo.Undo();
        // A new edit drops the redo history.
        undo.PushProperty(v => value = v, 0, 5);
        Assert.False(undo.CanRedo);
    }

    [Fact]
    public void NestedBatchesUndoAsOneStep()
    {
        var undo = new UndoService();
        var log = new List<string>();

        using (undo.BeginBatch("outer"))
        {
            // The first delegate logs the undo and the second logs the redo.
            undo.Push(new DelegateUndoUnit(() => log.Add("-a"), () => log.Add("+a"), null));
            using (undo.BeginBatch("inner"))
            {
                undo.Push(new DelegateUndoUnit(() => log.Add("-b"), () => log.Add("+b"), null));
            }
            // Nothing is on the stack until the outermost batch closes.
            Assert.False(undo.CanUndo);
        }

        undo.Undo();
        // Undo runs the batched units newest first (b, then a), and the redo below replays them in
        // push order.
        Assert.Equal(["-b", "-a"], log);
        Assert.False(undo.CanUndo);
        undo.Redo();
        Assert.Equal(["-b", "-a", "+a", "+b"], log);
    }

    [Fact]
    public void TrackedCollectionChangesAreUndoneAndRedoneWithoutBeingRecordedAgain()
    {
        var undo = new UndoService();
        var items = new ObservableCollection<string> { "a", "b", "c" };
        using var tracking = undo.TrackCollection(items);

        // Each change is one undo step: a,b,c becomes a,b,c,d, then b,c,d, then c,d,b after the
        // move, then c,x,b after the replace.
        items.Add("d");
        items.RemoveAt(0);
        items.Move(0, 2);
        items[1] = "x";
        Assert.Equal(["c", "x", "b"], items);

        // The replayed inverse changes raise collection events too, yet none is recorded as a new
        // edit; the later CanUndo and CanRedo checks would fail if they were.
        for (var i = 0; i < 4; i++)
            undo.Undo();
        Assert.Equal(["a", "b", "c"], items);
        Assert.False(undo.CanUndo);

        for (var i = 0; i < 4; i++)
            undo.Redo();
        Assert.Equal(["c", "x", "b"], items);
        Assert.False(undo.CanRedo);

        // A reset leaves nothing to restore, so the history goes.
        items.Clear();
        Assert.False(undo.CanUndo);
    }

    [Fact]
    public void LimitDropsTheOldestEdits()
    {
        var undo = new UndoService();
        var value = 0;
        // Three edits are recorded, 0→1, 1→2 and 2→3, while value itself stays 0.
        for (var i = 1; i <= 3; i++)
            undo.PushProperty(v => value = v, i - 1, i);

        // With the limit at 2, only the two newest edits stay: undoing them sets value to 2 and
        // then to 1, and the 0→1 edit is gone.
        undo.Limit = 2;
        undo.Undo();
        undo.Undo();
        Assert.Equal(1, value);
        Assert.False(undo.CanUndo);
    }

    [Fact]
    public void UnitThatThrowsIsDroppedAndRecordingGoesOn()
    {
        var undo = new UndoService();
        undo.Push(new DelegateUndoUnit(() => throw new InvalidOperationException(), () => { }, null));

        // The exception reaches the caller, but the unit is left on neither stack and IsPerforming
        // is reset.
        Assert.Throws<InvalidOperationException>(undo.Undo);
        Assert.False(undo.CanUndo);
        Assert.False(undo.CanRedo);
        Assert.False(undo.IsPerforming);
        undo.PushProperty(_ => { }, 0, 1);
        Assert.True(undo.CanUndo);
    }
}

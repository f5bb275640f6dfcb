using System.Collections.Concurrent;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 작업을 군더더기 없이 큐에 넣고, 수행 순서를 보장합니다.
/// <para>
/// <see cref="KeyedSerialTaskQueue{TKey}"/>의 키별 구현체로 사용됩니다.
/// </para>
/// </summary>
public class SerialTaskQueue
{
    private readonly object _sync = new();
    private Task _tail = Task.CompletedTask;

    /// <summary>작업을 큐에 등록하고, 이 작업의 <see cref="Task"/> 완료(Completed, Faulted, Canceled), 순서 보장</summary>
    /// <param name="work">실행할 작업</param>
    /// <returns>필요하면 await 가능한 작업 핸들(자신의 작업이 Faulted나 Canceled여도 완성됨)</returns>
    public Task Enqueue(Func<Task> work)
    {
        ArgumentNullException.ThrowIfNull(work);

        // Reading and replacing _tail in one lock keeps two callers from chaining onto the same
        // tail.
        lock (_sync)
        {
            Task task = RunAfter(_tail, work);
            // The next item waits on the guarded copy, so a faulted or canceled item never makes
            // later items throw. The caller still gets the unguarded task with its fault.
            _tail = Guard(task);
            return task;
        }
    }

    /// <summary>Task를 반환하고, 결과를 호출부에서 대기할 수 있는 버전입니다.</summary>
    public Task<TResult> Enqueue<TResult>(Func<Task<TResult>> work)
    {
        ArgumentNullException.ThrowIfNull(work);

        lock (_sync)
        {
            Task<TResult> task = RunAfter(_tail, work);
            _tail = Guard(task);
            return task;
        }
    }

    // tail -> work -> 다음 tail
    // 이전 할 일(tail)의 Task가 Faulted, Canceled여도 진행함. 그리고 다음 Task는 이전 Task의 완성여부를 구독함.
    private static Task Guard(Task task) =>
        task.ContinueWith(_ => { }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);

    private static async Task RunAfter(Task previous, Func<Task> work)
    {
        // Without this yield, an already finished tail would let work start synchronously while
        // Enqueue still holds the lock.
        await Task.Yield();   // 큐의 다음 Task는 항상 다른 Task 컨텍스트에서 실행됨.
        await previous;
        await work();
    }

    private static async Task<TResult> RunAfter<TResult>(Task previous, Func<Task<TResult>> work)
    {
        await Task.Yield();    // 큐잉과 실제 실행을 분리
        await previous;
        return await work();
    }
}

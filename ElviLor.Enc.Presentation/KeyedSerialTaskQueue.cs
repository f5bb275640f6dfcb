using System.Collections.Concurrent;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 키(Key)별로 순서를 보장하는 직렬 큐 입니다
/// </summary>
public class KeyedSerialTaskQueue<TKey>
{
    /// <summary>
    /// Queues are never removed, so one queue per distinct key lives as long as this object.
    /// </summary>
    private readonly ConcurrentDictionary<TKey, SerialTaskQueue> _queues = new();

    /// <summary>키를 기준으로 작업을 직렬화하고, 다른 키의 작업은 병렬처리</summary>
    /// <param name="key">작업을 구분하는 Key</param>
    /// <param name="work">실행할 작업</param>
    /// <returns>이 작업의 <see cref="Task"/> 완료(Completed, Faulted, Canceled), 순서 보장</returns>
    public Task Enqueue(TKey key, Func<Task> work) => GetQueue(key).Enqueue(work);
    /// <inheritdoc cref="Enqueue(TKey, Func{Task})"/>
    public Task<TResult> Enqueue<TResult>(TKey key, Func<Task<TResult>> work)
    {
        // GetOrAdd may build a spare queue under a race, but only the stored one ever receives
        // work.
        return GetQueue(key).Enqueue(work);
    }

    /// <summary>키에 해당하는 큐를 반환하며, 없으면 새로 만듭니다.</summary>
    private SerialTaskQueue GetQueue(TKey key) => _queues.GetOrAdd(key, _ => new SerialTaskQueue());
}

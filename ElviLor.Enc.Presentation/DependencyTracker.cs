namespace ElviLor.Enc.Presentation;

/// <summary>
/// 계산과 효과가 실행되는 동안 읽은 반응 상태를 수집합니다. 기록은 실행 중인 스레드의 스코프에만 남습니다.
/// </summary>
public static class DependencyTracker
{
    /// <summary>
    /// Each thread keeps its own stack, so reads on another thread are never recorded in this
    /// thread's scope.
    /// </summary>
    [ThreadStatic]
    private static Stack<HashSet<IObservableState>>? scopes;

    /// <summary>
    /// 현재 스레드에서 의존 기록이 수집되는 중이면 참을 반환합니다.
    /// </summary>
    public static bool IsTracking => scopes is { Count: > 0 };

    /// <summary>
    /// 현재 스코프에 읽기를 기록합니다. 수집 중이 아니면 아무 일도 하지 않습니다.
    /// </summary>
    public static void Track(IObservableState state)
    {
        // [ThreadStatic]의 지연 할당으로 생기는 null 비교는 정적 분석이 추적하지 못하므로 지역 변수로 고정합니다.
        var currentScopes = scopes;
        if (currentScopes is { Count: > 0 })
        {
            // Only the innermost scope receives the read; outer scopes do not see dependencies of
            // nested captures.
            currentScopes.Peek().Add(state);
        }
    }

    /// <summary>
    /// 스코프 안에서 식을 실행하고, 나온 의존 집합을 돌려줍니다. 중첩 실행은 내부 기록에만 반영되고
    /// 외부 스코프에는 전파되지 않습니다.
    /// </summary>
    public static T Capture<T>(Func<T> compute, out HashSet<IObservableState> dependencies)
    {
        ArgumentNullException.ThrowIfNull(compute);
        scopes ??= new Stack<HashSet<IObservableState>>();
        var set = new HashSet<IObservableState>(ReferenceEqualityComparer.Instance);
        scopes.Push(set);
        try
        {
            return compute();
        }
        finally
        {
            // The scope is popped in finally so a throwing expression cannot leave its set on the
            // stack to collect later reads.
            scopes.Pop();
            dependencies = set;
        }
    }

    /// <summary>
    /// 의존 기록을 멈춘 채 식을 실행합니다. 외부 의존을 이미 제공한 계산기가 사용합니다.
    /// </summary>
    public static T Untracked<T>(Func<T> read)
    {
        ArgumentNullException.ThrowIfNull(read);
        var previous = scopes;
        // Setting the stack to null hides every outer scope, so reads are not recorded even by
        // enclosing captures.
        scopes = null;
        try
        {
            return read();
        }
        finally
        {
            // The previous stack is restored so tracking resumes for the enclosing capture.
            scopes = previous;
        }
    }
}

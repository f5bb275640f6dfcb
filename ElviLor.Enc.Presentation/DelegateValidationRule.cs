namespace ElviLor.Enc.Presentation;

/// <summary>
/// 대리자(동기/비동기)로 정의하는 속성 검증 규칙입니다.
/// </summary>
public sealed class DelegateValidationRule : IValidationRule
{
    /// <summary>
    /// All three constructors reduce to this shape: owner instance, value and token. The first two
    /// ignore the owner.
    /// </summary>
    private readonly Func<object?, object?, CancellationToken, ValueTask<string?>> _validate;

    /// <summary>값만 받아 동기적으로 검증하는 규칙을 만듭니다.</summary>
    public DelegateValidationRule(string propertyName, Func<object?, string?> rule)
    {
        // Names are matched by exact string comparison in the engine, so this must equal the
        // property name exactly.
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentException("값이 비어 있습니다.", nameof(propertyName));
        ArgumentNullException.ThrowIfNull(rule);
        PropertyName = propertyName;
        // The sync rule runs inside ValidateAsync itself, so an exception from it is thrown
        // straight out of the call. The token is ignored.
        _validate = (_, value, _) => new ValueTask<string?>(rule(value));
    }

    /// <summary>값과 취소 토큰을 받아 비동기로 검증하는 규칙을 만듭니다.</summary>
    public DelegateValidationRule(string propertyName, Func<object?, CancellationToken, Task<string?>> rule)
    {
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentException("값이 비어 있습니다.", nameof(propertyName));
        ArgumentNullException.ThrowIfNull(rule);
        PropertyName = propertyName;
        // A new task is started on every validation. Cancelling it is up to the rule.
        _validate = (_, value, token) => new ValueTask<string?>(rule(value, token));
    }

    /// <summary>소유 객체, 값, 취소 토큰을 받아 검증하는 규칙을 만듭니다.</summary>
    public DelegateValidationRule(string propertyName, Func<object?, object?, CancellationToken, ValueTask<string?>> rule)
    {
        if (string.IsNullOrEmpty(propertyName)) throw new ArgumentException("값이 비어 있습니다.", nameof(propertyName));
        ArgumentNullException.ThrowIfNull(rule);
        PropertyName = propertyName;
        _validate = rule;
    }

    /// <summary>검증 대상 속성 이름</summary>
    public string PropertyName { get; }

    /// <summary>검증을 수행하고, 오류가 있으면 메세지를 반환합니다.</summary>
    public ValueTask<string?> ValidateAsync(object? instance, object? value, CancellationToken token)
        => _validate(instance, value, token);
}

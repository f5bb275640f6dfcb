using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ElviLor.Enc.Presentation {
    /// <summary>
    /// A null result from ValidateAsync means valid, and any other string is the error message.
    /// PropertyName may be null.
    /// </summary>
    public interface IValidationRule {
        string? PropertyName { get; }

        /// <summary>
        /// 값을 비동기로 검증합니다. 오류가 있으면 오류 메시지를 반환합니다.
        /// </summary>
        ValueTask<string?> ValidateAsync(object instance, object? value, CancellationToken token);
    }

    /// <summary>
    /// Rules are chosen per instance, so two objects of one type may get different rule sets.
    /// </summary>
    public interface IValidationRuleProvider {
        /// <summary>
        /// 지정된 인스턴스에 적용할 <see cref="IValidationRule"/> 목록을 반환합니다.
        /// </summary>
        IEnumerable<IValidationRule> GetRules(object instance);
    }
}

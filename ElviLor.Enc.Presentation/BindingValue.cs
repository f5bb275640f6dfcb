using System;
using System.Globalization;
using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     값을 바인딩 변환기와 바인딩 계산특성에서 공통으로 사용하기 위한 도우미 묶음입니다.
/// </summary>
internal static class BindingValue
{
    /// <summary>
    ///     값이 참인지 판단합니다. bool 은 그 값, 문자열은 비어 있지 않으면 참이고, null 과 UnsetValue 는 거짓,
    ///     그 밖의 값은 참입니다.
    /// </summary>
    public static bool IsTruthy(object? value)
    {
        // Any other value, including the number 0, is truthy.
        return value switch
        {
            bool flag => flag,
            string text => text.Length > 0,
            // null 과 결측 토큰(UnsetValue)은 거짓입니다.
            null => false,
            _ => value != DependencyProperty.UnsetValue
        };
    }

    /// <summary>
    ///     등가 여부를 판단합니다. 객체 동등성을 먼저 따르고 실패하면 InvariantCulture 문자열로
    ///     비교하여 int/double 등 숫자 형식 차이를 무시합니다. 단순 동등성 비교에 적합합니다.
    /// </summary>
    public static bool ValueEquals(object? left, object? right)
    {
        // Object equality is tried first; the text comparison is only a fallback.
        if (Equals(left, right))
            return true;
        if (left is null || right is null)
            return false;

        // Example: int 1 and double 1.0 both give "1". But 0.1f and 0.1d give different text and
        // are unequal.
        return string.Equals(System.Convert.ToString(left, CultureInfo.InvariantCulture),
            System.Convert.ToString(right, CultureInfo.InvariantCulture), StringComparison.Ordinal);
    }

    /// <summary>
    ///     바인딩 결과를 대상 형식에 맞춥니다. Visibility 대상에는 <paramref name="falseVisibility" />를,
    ///     그 밖의 대상에는 bool을 반환합니다.
    /// </summary>
    public static object ToBooleanTarget(bool result, Type targetType, Visibility falseVisibility)
    {
        // Any target other than Visibility, including string and object, receives a boxed bool.
        return targetType == typeof(Visibility) ? result ? Visibility.Visible : falseVisibility : result;
    }
}

using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 바인딩된 값에 대한 선언적 조건입니다 — true / false 컨버터 분기를
/// 대신한다. 규칙이 하나도 없으면 truthy로 해석된다(bool → 자기 값,
/// null·0·빈 문자열 → false, 그 외 → true). 여러 규칙은 모두 만족해야 참이다.
/// </summary>
public sealed class ValueCondition
{
    /// <summary>같음 — 값 또는 쉼표로 구분한 값 목록(문자열 XAML 대응).</summary>
    public object? Equal { get; set; }

    /// <summary>다름 — 값 또는 쉼표로 구분한 값 목록.</summary>
    public object? NotEqual { get; set; }

    /// <summary>포함 — 값 또는 목록.</summary>
    public object? In { get; set; }

    /// <summary>>= 하한.</summary>
    public object? Min { get; set; }

    /// <summary>&lt;= 상한.</summary>
    public object? Max { get; set; }

    /// <summary>[Flags] 열거형의 플래그 보유.</summary>
    public object? HasFlag { get; set; }

    /// <summary>결과를 반전.</summary>
    public bool Invert { get; set; }

    /// <summary>어떤 규칙이든 설정되어 있는지.</summary>
    public bool HasAnyRule => Equal != null || NotEqual != null || In != null
                              || Min != null || Max != null || HasFlag != null;

    /// <summary>value가 조건을 만족하는지.</summary>
    public bool Evaluate(object? value)
    {
        // Invert applies after every rule and after the truthy fallback, so an empty condition
        // with Invert set yields the falsy test.
        var result = EvaluateCore(value);
        return Invert ? !result : result;
    }

    private bool EvaluateCore(object? value)
    {
        // Bindings pass UnsetValue before a source resolves; treating it as null makes it falsy
        // and lets Equal or In match on null.
        if (ReferenceEquals(value, DependencyProperty.UnsetValue))
            value = null;

        // With no rule set, the value itself is the test: false, null, 0 and empty strings count
        // as false, and everything else counts as true. BindingValue.IsTruthy keeps 0 true for
        // BooleanLogicConverter, so a number is tested here.
        if (!HasAnyRule)
            return value is not (string or Enum) && TryToDouble(value, out var number)
                ? number != 0
                : BindingValue.IsTruthy(value);

        // Rules are combined with AND, and the first failing rule stops the check; the order does
        // not change the result.
        if (Equal != null && !MatchesAny(value, Equal)) return false;
        if (NotEqual != null && MatchesAny(value, NotEqual)) return false;
        if (In != null && !MatchesAny(value, In)) return false;
        // A null value compares below any bound, so Min fails on null and Max passes on null.
        if (Min != null && Compare(value, Min) < 0) return false;
        if (Max != null && Compare(value, Max) > 0) return false;
        if (HasFlag != null && !HasEnumFlag(value, HasFlag)) return false;
        return true;
    }

    /// <summary>value가 candidates(단일 또는 목록) 중 하나와 같은지.</summary>
    public static bool MatchesAny(object? value, object? candidates)
    {
        // A string candidate is split on commas, so Equal-style lists such as "A, B" work from
        // XAML.
        foreach (var candidate in Enumerate(candidates))
        {
            if (BindingValue.ValueEquals(value, candidate)) return true;
        }
        return false;
    }

    /// <summary>
    /// value와 other를 비교해 -1 / 0 / 1을 반환한다. 숫자는 수치로, 그 외에는
    /// IComparable 또는 문자열 순으로 비교한다 — 문자열 바인딩의 Min/Max 대응.
    /// </summary>
    public static int Compare(object? value, object other)
    {
        // Null always sorts first, even against an equal null-like bound.
        if (value == null) return -1;

        // Both sides are compared as numbers when possible, so "10" vs 9 compares as 10 > 9, not
        // as the text "10" < "9".
        if (TryToDouble(value, out var left) && TryToDouble(other, out var right))
            return left.CompareTo(right);

        if (value is IComparable comparable)
        {
            try
            {
                // The bound is converted to the value's type first so IComparable.CompareTo does
                // not throw on mixed types, such as a string bound against a DateTime value; a
                // bound against an enum value is read as a name, ignoring case, through ConvertTo.
                object otherConverted = other.GetType() == value.GetType()
                                            ? other
                                            : value is Enum
                                                ? ConvertTo(other, value.GetType())!
                                                : Convert.ChangeType(other, value.GetType(), CultureInfo.InvariantCulture);
                return comparable.CompareTo(otherConverted);
            }
            catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException or ArgumentException)
            {
                // 호환 불가 → 문자열 비교로 폴백한다.
            }
        }

        // The last fallback is ordinal, not culture-aware, so "a" sorts after "Z".
        return string.CompareOrdinal(Convert.ToString(value, CultureInfo.InvariantCulture),
                                     Convert.ToString(other, CultureInfo.InvariantCulture));
    }

    /// <summary>value(열거형)가 flag 플래그를 포함하는지.</summary>
    public static bool HasEnumFlag(object? value, object flag)
    {
        if (value is not Enum enumValue) return false;

        var type = enumValue.GetType();
        // A flag given as text in XAML, such as "Read, Write", is parsed against the value's own
        // enum type, ignoring case.
        var flagEnum = flag as Enum;
        if (flagEnum == null)
        {
            try
            {
                flagEnum = (Enum)Enum.Parse(type, Convert.ToString(flag, CultureInfo.InvariantCulture) ?? string.Empty, ignoreCase: true);
            }
            catch (ArgumentException)
            {
                // An unknown flag name makes the rule false rather than throwing during binding.
                return false;
            }
        }
        return enumValue.HasFlag(flagEnum);
    }

    /// <summary>
    /// value를 targetType으로 변환한다. 문자열은 먼저 TypeConverter를 거쳐 보고,
    /// 그다음 열거형 파싱 또는 일반 변환을 시도하며, 그래도 안 되면 value를
    /// 그대로 반환한다.
    /// </summary>
    public static object? ConvertTo(object? value, Type targetType)
    {
        // No conversion is done when the value already fits the target type or the target type is
        // object.
        if (value == null || targetType == typeof(object) || targetType.IsInstanceOfType(value))
            return value;

        if (value is string text)
        {
            try
            {
                var converter = TypeDescriptor.GetConverter(targetType);
                // TypeConverter comes first so XAML-style strings like "Visible" or "#FF0000"
                // become their target types.
                if (converter.CanConvertFrom(typeof(string)))
                    return converter.ConvertFromInvariantString(text);
            }
            catch (Exception ex) when (ex is NotSupportedException or FormatException or ArgumentException)
            {
                // 변환 불가 → 일반 변환으로 폴백한다.
            }
        }

        try
        {
            // Nullable<T> is unwrapped because Convert.ChangeType cannot target Nullable directly.
            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlying.IsEnum)
                return Enum.Parse(underlying, Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty, ignoreCase: true);
            return Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException or ArgumentException)
        {
            // On failure the raw value is returned, and WPF then reports any type mismatch as a
            // binding error.
            return value;
        }
    }

    /// <summary>
    /// Strings must be matched before IEnumerable because a string is itself enumerable by
    /// characters.
    /// </summary>
    private static IEnumerable<object?> Enumerate(object? candidates)
    {
        switch (candidates)
        {
            case string text:
                foreach (var part in text.Split(','))
                    yield return part.Trim();
                break;
            case IEnumerable enumerable:
                foreach (var item in enumerable)
                    yield return item;
                break;
            default:
                yield return candidates;
                break;
        }
    }

    private static bool TryToDouble(object? value, out double result)
    {
        switch (value)
        {
            case double d:
                result = d;
                return true;
            // Every built-in numeric type is widened to double; very large long or decimal values
            // can lose precision.
            case float or int or long or short or byte or sbyte or uint or ulong or ushort or decimal:
                result = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            // Enums compare by their underlying number, so Min and Max follow the declared numeric
            // order; a bound given by name is parsed to the enum in Compare.
            case Enum e:
                result = Convert.ToDouble(e, CultureInfo.InvariantCulture);
                return true;
            case string s:
                // Strings that do not parse as numbers fall through to the IComparable or string
                // comparison.
                return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
            default:
                result = 0;
                return false;
        }
    }
}

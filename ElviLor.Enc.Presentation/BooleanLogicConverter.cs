using System;
using System.Globalization;
using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     여러 값의 부울 논리(AND·OR·XOR)를 계산하는 변환기입니다. Visibility 대상에는 거짓일 때
///     <see cref="FalseVisibility" />(기본 Collapsed)를 쓰며, 레이아웃 자리를 남겨야 하면 FalseVisibility="Hidden" 을
///     명시합니다. 참·거짓 판정 규칙은 <see cref="BindingValue.IsTruthy" />가 소유합니다.
/// </summary>
public class BooleanLogicConverter : MultiConverterBase<BooleanLogicConverter>
{
    /// <summary>
    ///     <see cref="BooleanLogicMode" />를 사용합니다. Or·Xor 가 아닌 모드는 모든 값이 참인지(AND)를 판단합니다.
    /// </summary>
    public BooleanLogicMode Mode { get; set; }

    /// <summary>
    ///     true 면 논리 결과를 뒤집습니다. 기본값은 뒤집지 않습니다.
    /// </summary>
    public bool Invert { get; set; }

    /// <summary>
    ///     결과가 false 일 때 Visibility 대상에 쓸 값입니다. 기본값은 Collapsed 입니다.
    /// </summary>
    public Visibility FalseVisibility { get; set; } = Visibility.Collapsed;

    /// <inheritdoc />
    public override object? Convert(object?[] values, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // Any mode other than Or and Xor, including unknown values, is treated as And.
        var result = this.Mode switch
        {
            BooleanLogicMode.Or => Any(values),
            BooleanLogicMode.Xor => OddCount(values),
            _ => All(values)
        };

        // 부정은 결과값을 다른 타입으로 바꾸기 전에 적용합니다.
        return BindingValue.ToBooleanTarget(this.Invert ? !result : result, targetType, this.FalseVisibility);
    }

    /// <summary>
    /// An empty array is true, since no value is false.
    /// </summary>
    private static bool All(object?[] values)
    {
        foreach (var value in values)
            if (!BindingValue.IsTruthy(value))
                return false;

        return true;
    }

    /// <summary>
    /// An empty array is false.
    /// </summary>
    private static bool Any(object?[] values)
    {
        foreach (var value in values)
            if (BindingValue.IsTruthy(value))
                return true;

        return false;
    }

    /// <summary>
    /// True when an odd number of values are truthy; for example true, true, true gives true.
    /// </summary>
    private static bool OddCount(object?[] values)
    {
        var result = false;
        foreach (var value in values)
            result ^= BindingValue.IsTruthy(value);

        return result;
    }
}

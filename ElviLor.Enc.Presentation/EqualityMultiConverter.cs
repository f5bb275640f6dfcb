using System;
using System.Globalization;
using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     여러 값이 모두 기준값과 같은지 판단하여 bool 또는 Visibility 대상에 맞는
///     표시 상태(Visible/FalseVisibility)를 선택합니다. 둘 이상의 조건을
///     한 번에 평가해 상태 수를 줄입니다. 숫자는 InvariantCulture 로 정규화하여 비교합니다.
/// </summary>
public class EqualityMultiConverter : MultiConverterBase<EqualityMultiConverter>
{
    /// <summary>
    ///     결과가 false 일 때 Visibility 대상에 쓸 값. 기본값은 Collapsed.
    /// </summary>
    public Visibility FalseVisibility { get; set; } = Visibility.Collapsed;

    /// <summary>
    ///     true 면 비교 결과를 뒤집는다. 등가의 부정 조건에 쓴다.
    /// </summary>
    public bool Invert { get; set; }

    /// <inheritdoc />
    public override object? Convert(object?[] values, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // values[0]은 기준값, 나머지는 비교 대상입니다. UnsetValue 가 있으면 같지 않은 것으로 봅니다.
        var equal = values.Length >= 2;
        // With fewer than two values, equal is false and the loop never runs.
        for (var i = 1; equal && i < values.Length; i++)
        {
            if (values[0] == DependencyProperty.UnsetValue ||
                values[i] == DependencyProperty.UnsetValue)
            {
                equal = false;
                break;
            }

            // Each value is compared to values[0], and the loop stops at the first mismatch.
            equal = BindingValue.ValueEquals(values[0], values[i]);
        }

        return BindingValue.ToBooleanTarget(this.Invert ? !equal : equal, targetType, this.FalseVisibility);
    }
}

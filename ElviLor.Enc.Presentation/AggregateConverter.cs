using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     여러 값을 하나의 숫자로 접는 집계 변환기다.
///     변환할 수 없는 값은 건너뛴다. 합·개수는 값이 없으면 0이고, 나머지 모드는 변환할 수 있는 값이 없으면
///     Binding.DoNothing 을 돌려준다.
/// </summary>
public class AggregateConverter : MultiConverterBase<AggregateConverter>
{
    /// <summary>
    ///     값을 어떻게 집계할지를 정한다. 기본값은 합(Sum)이다.
    /// </summary>
    public AggregateMode Mode { get; set; } = AggregateMode.Sum;

    /// <inheritdoc />
    public override object Convert(object?[] values, Type targetType, object? parameter,
        CultureInfo culture)
    {
        var numericCount = 0;
        var sum = 0d;
        // Seeds chosen so the first number always replaces them; they are only read when at least
        // one number exists.
        var minimum = double.MaxValue;
        var maximum = double.MinValue;

        // 모든 모드가 같은 순회에서 누계를 키워 두 번 도는 비용을 막는다.
        foreach (var value in values)
        {
            if (!TryToDouble(value, out var number))
                continue;

            numericCount++;
            sum += number;
            minimum = Math.Min(minimum, number);
            maximum = Math.Max(maximum, number);
        }

        try
        {
            // 개수는 숫자로 변환할 수 있는 원소 수를 헤아린다. 숫자가 하나도 없어도 0이다.
            if (this.Mode == AggregateMode.Count)
                return MathExpression.ConvertNumber(numericCount, targetType);
            if (this.Mode == AggregateMode.Sum)
                return MathExpression.ConvertNumber(sum, targetType);
            // Average, Min and Max have no meaning on zero numbers, so the target keeps its current
            // value.
            if (numericCount == 0)
                return Binding.DoNothing;

            // Any mode other than Average and Min, including unknown values, falls through to Max.
            var result = this.Mode switch
            {
                AggregateMode.Average => sum / numericCount,
                AggregateMode.Min => minimum,
                _ => maximum
            };

            return MathExpression.ConvertNumber(result, targetType);
        }
        catch (Exception ex) when (ex is InvalidCastException or OverflowException)
        {
            // A result the target type cannot hold, such as NaN for an int, leaves the target
            // unchanged.
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Shared with MathConverter and MultiMathConverter. Strings are parsed with invariant culture,
    /// so "1.5" parses but "1,5" does not.
    /// </summary>
    internal static bool TryToDouble(object? value, out double number)
    {
        number = 0;
        if (value is null || value == DependencyProperty.UnsetValue)
            return false;
        // Convert.ToDouble would accept group separators and read "1,5" as 15.
        if (value is string text)
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        try
        {
            number = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException)
        {
            return false;
        }
    }
}

using System;
using System.Globalization;
using System.Windows.Data;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     여러 다중 바인딩 값에 식을 적용해 대상 형식으로 반환합니다. 식은 변환 매개변수로 받으며 {n} 은
///     n 번째 값입니다. 숫자로 바꿀 수 없는 값을 참조하거나 식이 잘못되면 Binding.DoNothing 을 돌려줍니다.
/// </summary>
public class MultiMathConverter : MultiConverterBase<MultiMathConverter>
{
    /// <inheritdoc />
    public override object? Convert(object?[] values, Type targetType, object? parameter,
        CultureInfo culture)
    {
        if (parameter is not string expression || string.IsNullOrWhiteSpace(expression))
            return Binding.DoNothing;

        try
        {
            return MathExpression.ConvertNumber(MathExpression.Evaluate(expression, index =>
            {
                // An out-of-range index or a non-numeric value throws, and the catch turns that
                // into DoNothing; for example "{2}" with two values fails.
                if (index < 0 || index >= values.Length ||
                    !AggregateConverter.TryToDouble(values[index], out var value))
                    throw new FormatException($"[MultiMathConverter] {{{index}}} 값을 숫자로 변환할 수 없습니다.");

                return value;
            }), targetType);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            // An unreadable expression, or a result the target type cannot hold, leaves the target
            // unchanged.
            return Binding.DoNothing;
        }
    }
}

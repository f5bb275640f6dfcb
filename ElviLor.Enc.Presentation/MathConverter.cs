using System;
using System.Globalization;
using System.Windows.Data;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     바인딩 값에 수치 식을 적용해 대상 형식으로 반환합니다.
///
///     식은 변환 매개변수로 받으며, 값 참조({n} 또는 x)는 모두 바인딩 값으로 평가합니다.
///     숫자가 아닌 값이나 식 오류는 DoNothing 을 돌려주어 대상의 기존 값을 유지합니다.
/// </summary>
public class MathConverter : MarkupConverterExtension<MathConverter>
{
    /// <inheritdoc />
    public override object? Convert(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // A missing or blank expression leaves the target unchanged.
        if (parameter is not string expression || string.IsNullOrWhiteSpace(expression))
            return Binding.DoNothing;

        // Null, UnsetValue and values that are not numbers leave the target unchanged.
        if (!AggregateConverter.TryToDouble(value, out var number))
            return Binding.DoNothing;

        try
        {
            // Every {n} and x reads the same single value; for example "{1}*2" with a value of 5
            // gives 10.
            var result = MathExpression.Evaluate(expression, _ => number);
            return MathExpression.ConvertNumber(result, targetType);
        }
        catch (Exception ex) when (ex is FormatException or InvalidCastException or OverflowException)
        {
            // An unreadable expression, or a result the target type cannot hold, leaves the target
            // unchanged.
            return Binding.DoNothing;
        }
    }

    /// <inheritdoc />
    public override object? ConvertBack(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // 수식을 되돌릴 수 없으므로 갱신을 건너뜁니다.
        return Binding.DoNothing;
    }
}

#nullable enable

using System;
using System.Globalization;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     다중 바인딩 값 배열의 사본을 명령 매개변수로 전달하는 변환기다.
/// </summary>
public class CommandParametersConverter : MultiConverterBase<CommandParametersConverter>
{
    /// <inheritdoc />
    public override object? Convert(object?[] values, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // 바인딩 엔진이 넘긴 배열을 그대로 노출하지 않고, 바인딩 갱신 시점의 값을 담은 사본을 돌려준다.
        return values.Clone();
    }
}

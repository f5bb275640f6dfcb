using System;
using System.Globalization;
using System.Windows;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     첫 유효 값을 선택한다. null 과 UnsetValue 는 없는 값으로 건너뛰고, 모두 없으면 변환 매개변수를 폴백으로 쓴다.
/// </summary>
public class FirstNonNullConverter : MultiConverterBase<FirstNonNullConverter>
{
    /// <summary>
    ///     true 면 빈 문자열도 없는 값으로 취급합니다. 기본값은 false 로 null 만 없음으로 두며 빈 문자열을 유지합니다.
    /// </summary>
    public bool TreatEmptyStringAsNull { get; set; }

    /// <inheritdoc />
    public override object? Convert(object?[] values, Type targetType, object? parameter,
        CultureInfo culture)
    {
        foreach (var value in values)
        {
            if (value is null || value == DependencyProperty.UnsetValue)
                continue;
            if (this.TreatEmptyStringAsNull && value is string text && text.Length == 0)
                continue;

            return value;
        }

        // With no usable value, the converter parameter is returned, which may itself be null.
        return parameter;
    }
}

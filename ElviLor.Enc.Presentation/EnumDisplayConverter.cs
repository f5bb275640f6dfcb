using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     enum 값을 화면 문구로 바꿉니다. 먼저 ILocalizationService 키 Enum.{형식}.{값}
///     를 확인하고, 없을 때만 System.ComponentModel.DescriptionAttribute 를, 그것도 없으면 값의 이름을 씁니다.
/// </summary>
public sealed class EnumDisplayConverter : MarkupConverterExtension<EnumDisplayConverter>
{
    /// <inheritdoc />
    public override object? Convert(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // Non-enum values, including null, pass through unchanged.
        if (value is not Enum enumValue)
            return value;

        var type = enumValue.GetType();
        var member = enumValue.ToString();

        // 로캘의 enum 항목을 먼저 조회해 언어 변경이 반영되게 한다.
        var localization = ContainerProvider.Resolve<ILocalizationService>();
        if (localization != null)
        {
            var key = "Enum." + type.Name + "." + member;
            var localized = localization.GetString(key);
            // Treats a result equal to the key as a missing entry.
            if (!string.Equals(localized, key, StringComparison.Ordinal))
                return localized;
        }

        // 리소스에 없을 때만 값에 붙은 설명을, 그것도 없으면 값의 이름을 쓴다.
        var description = type.GetField(member)
            ?.GetCustomAttribute<DescriptionAttribute>()?.Description;
        return description ?? member;
    }

    /// <inheritdoc />
    public override object? ConvertBack(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // 값 이름(대소문자 무시)으로 되돌립니다. 맞는 값이 없으면 갱신을 건너뜁니다.
        if (targetType.IsEnum && value is string text)
        {
            try
            {
                // The third argument makes matching ignore case. Numeric strings also parse, even
                // to values not defined in the enum.
                return Enum.Parse(targetType, text, true);
            }
            catch (ArgumentException)
            {
                return Binding.DoNothing;
            }
        }

        // Values that are not strings, or targets that are not enums, go back unchanged.
        return value;
    }
}

using System;
using System.Linq;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     enum의 값 목록을 항목 원본으로 제공합니다. Exclude 로 제외 항목을 정합니다.
///     표시 문구는 스타일의 EnumDisplay 변환과 바인딩해 정하며, 로캘 등록 시 언어 변경이 그대로 반영됩니다.
/// </summary>
public class EnumSourceExtension : MarkupExtension
{
    /// <summary>
    ///     XAML 속성 구문을 위한 기본 생성자입니다.
    /// </summary>
    public EnumSourceExtension()
    {
    }

    /// <summary>
    ///     열거형 타입을 생성자 인수로 받는 생성자입니다.
    /// </summary>
    public EnumSourceExtension(Type? enumType)
    {
        this.EnumType = enumType;
    }

    /// <summary>
    ///     열거형 타입. 지정하지 않으면 enum 타입이 필요하다는 오류가 발생합니다.
    /// </summary>
    public Type? EnumType { get; set; }

    /// <summary>
    ///     제외할 항목 이름. 쉼표로 구분하며 대소문자를 구분하지 않습니다.
    /// </summary>
    public string? Exclude { get; set; }

    /// <inheritdoc />
    public override object? ProvideValue(IServiceProvider serviceProvider)
    {
        var type = this.EnumType;
        // Null and non-enum types both fail at XAML load.
        if (type?.IsEnum != true)
            throw new InvalidOperationException("EnumSource에는 enum 타입이 필요합니다.");

        var values = Enum.GetValues(type).Cast<object>();
        var exclude = this.Exclude;
        if (exclude is { Length: > 0 })
        {
            var excluded = exclude
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Matched by name; an alias value whose ToString gives the first name for that number
            // shares that name's exclusion.
            values = values.Where(v => !excluded.Contains(v.ToString() ?? string.Empty));
        }

        // Materialized so the items source is a fixed array and the filter runs only once.
        return values.ToArray();
    }
}

using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     바인딩 값을 XAML에 정의한 키/값 쌍에 따라 다른 값으로 매핑합니다.
/// </summary>
[ContentProperty(nameof(Items))]
public class KeyToValueConverter : MarkupConverterExtension<KeyToValueConverter>
{
    /// <summary>
    ///     키/값 쌍 목록. 일치하는 키가 없으면 <see cref="Default" />를 사용합니다.
    /// </summary>
    public Collection<KeyValue> Items { get; } = [];

    /// <summary>
    ///     일치하는 키가 없을 때 사용합니다. 기본값은 바인딩을 갱신하지 않습니다.
    /// </summary>
    public object? Default { get; set; } = Binding.DoNothing;

    /// <inheritdoc />
    public override object? Convert(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // 키 비교는 선언 순서대로 수행하며 처음 일치한 쌍을 씁니다.
        foreach (var item in this.Items)
            if (KeyEquals(item.Key, value))
                return item.Value;

        // The default is DoNothing unless XAML sets Default, so a missing key leaves the target's
        // value as it is.
        return this.Default;
    }

    /// <inheritdoc />
    public override object? ConvertBack(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // 양방향 바인딩을 위해 값에서 원래 키를 찾습니다. 없으면 갱신을 거부합니다.
        foreach (var item in this.Items)
            if (Equals(item.Value, value))
                return item.Key;

        return Binding.DoNothing;
    }

    /// <summary>
    /// Keys written in XAML arrive as strings, so the fallback compares key text with the value's
    /// invariant text. Example: key "3" matches int 3.
    /// </summary>
    private static bool KeyEquals(object? key, object? value)
    {
        if (key is null || value is null)
            return key is null && value is null;

        // Example: key "True" matches bool true because true's text is "True".
        return Equals(key, value) ||
               string.Equals(key.ToString(),
                   System.Convert.ToString(value, CultureInfo.InvariantCulture),
                   StringComparison.Ordinal);
    }
}

/// <summary>
///     KeyToValueConverter에서 한 쌍을 이루는 키와 값입니다.
/// </summary>
public class KeyValue
{
    /// <summary>
    ///     키입니다. 바인딩에서 전달된 값과 같거나 문자열이 같으면 해당 쌍을 선택합니다.
    /// </summary>
    public object? Key { get; set; }

    /// <summary>
    ///     키가 일치할 때 반환합니다. 보통 문자열 같은 표시 가능 값을 정합니다.
    /// </summary>
    public object? Value { get; set; }
}

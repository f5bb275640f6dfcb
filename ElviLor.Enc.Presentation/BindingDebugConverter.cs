using System;
using System.Diagnostics;
using System.Globalization;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     바인딩 값을 바꾸지 않고 그대로 돌려주며 Trace 에 기록하는 진단용 변환기입니다.
///     BreakOnConvert 가 true 이고 디버거가 연결되어 있으면 변환할 때 중단합니다.
/// </summary>
public class BindingDebugConverter : MarkupConverterExtension<BindingDebugConverter>
{
    /// <summary>
    ///     기록 접두에 붙여 여러 바인딩을 구분하는 태그입니다.
    /// </summary>
    public string? Tag { get; set; }

    /// <summary>
    ///     true 면 디버거가 연결된 경우 변환 시 중단합니다.
    /// </summary>
    public bool BreakOnConvert { get; set; }

    /// <summary>
    /// Example: Tag "Width" gives the prefix "[BindingDebug:Width]"; without a tag it is
    /// "[BindingDebug]".
    /// </summary>
    private string Suffix => string.IsNullOrEmpty(this.Tag) ? string.Empty : ":" + this.Tag;

    /// <inheritdoc />
    public override object? Convert(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        Trace.WriteLine(
            $"[BindingDebug{this.Suffix}] Convert: {Describe(value)} → {targetType.Name} (parameter: {parameter ?? "없음"})");
        if (this.BreakOnConvert && Debugger.IsAttached)
            Debugger.Break();

        // The value is returned unchanged, so inserting this converter does not alter the binding
        // result.
        return value;
    }

    /// <inheritdoc />
    public override object? ConvertBack(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        Trace.WriteLine($"[BindingDebug{this.Suffix}] ConvertBack: {Describe(value)} → {targetType.Name}");
        if (this.BreakOnConvert && Debugger.IsAttached)
            Debugger.Break();

        return value;
    }

    private static string Describe(object? value)
    {
        return value != null ? $"{value.GetType().Name} '{value}'" : "(null)";
    }
}

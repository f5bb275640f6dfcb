using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     XAML 에서 마크업 확장으로 바로 쓸 수 있는 값 변환기의 베이스 클래스입니다.
///     ProvideValue 는 자기 자신을 돌려주므로 XAML 에서 설정한 속성이 그 인스턴스에 남습니다.
/// </summary>
/// <typeparam name="T">
///     파생 변환기 형식입니다.
/// </typeparam>
public abstract class MarkupConverterExtension<T> : MarkupExtension, IValueConverter
    where T : class, new()
{
    /// <inheritdoc />
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    /// <inheritdoc />
    public abstract object? Convert(object? value, Type targetType, object? parameter,
        CultureInfo culture);

    /// <inheritdoc />
    public abstract object? ConvertBack(object? value, Type targetType, object? parameter,
        CultureInfo culture);
}

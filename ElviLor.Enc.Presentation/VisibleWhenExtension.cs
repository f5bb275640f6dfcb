using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 값이 조건을 만족할 때 Visible을 돌려주고, 아니면 Else(기본 Collapsed)를
/// 돌려준다 — 예전 Visibility 변환기를 대신한다.
/// </summary>
/// <remarks>
/// <code>
/// Visibility="{Binding State, Converter={StaticResource NullToVisibilityConverter}}"
/// ⇒ Visibility="{enx:VisibleWhen State}"
///
/// Visibility="{Binding UseFlags.IsNous, Converter={StaticResource BoolToVisibilityConverter}}"
/// ⇒ Visibility="{enx:VisibleWhen UseFlags.IsNous}"
///
/// Visibility="{Binding SortType, Converter={StaticResource EnumToBooleanConverter}, ConverterParameter=Reset}"
/// ⇒ Visibility="{enx:VisibleWhen SortType, Equal=Reset}"
/// </code>
/// 조건 종류는 <see cref="ValueCondition"/>을 참고한다. 조건을 만족하지 않으면
/// Else를 적용한다.
/// </remarks>
[MarkupExtensionReturnType(typeof(object))]
public class VisibleWhenExtension : MarkupExtension
{
    public VisibleWhenExtension()
    {
    }

    public VisibleWhenExtension(string path)
    {
        Path = path;
    }

    [ConstructorArgument("path")]
    public string? Path { get; set; }

    public object? Equal { get; set; }
    public object? NotEqual { get; set; }
    public object? In { get; set; }
    public object? Min { get; set; }
    public object? Max { get; set; }
    public object? HasFlag { get; set; }
    public bool Invert { get; set; }

    /// <summary>조건을 만족하지 않을 때의 표시 상태(기본 Collapsed).</summary>
    public Visibility Else { get; set; } = Visibility.Collapsed;

    public string? ElementName { get; set; }
    public object? Source { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The rules are the same as in WhenExtension; only the outcome is fixed to Visible or
        // Else.
        var condition = new ValueCondition
        {
            Equal = Equal,
            NotEqual = NotEqual,
            In = In,
            Min = Min,
            Max = Max,
            HasFlag = HasFlag,
            Invert = Invert
        };
        // OneWay, because visibility is never written back to the source.
        var binding = new Binding
        {
            Mode = BindingMode.OneWay,
            Converter = new VisibleWhenConverter(condition, Else)
        };
        if (Path != null)
            binding.Path = new PropertyPath(Path);
        // ElementName wins over Source when both are set.
        if (ElementName != null)
            binding.ElementName = ElementName;
        else if (Source != null)
            binding.Source = Source;
        // The binding's own ProvideValue is returned so the extension also works inside templates
        // and styles.
        return binding.ProvideValue(serviceProvider);
    }

    private sealed class VisibleWhenConverter : IValueConverter
    {
        private readonly ValueCondition condition;
        private readonly Visibility elseValue;

        public VisibleWhenConverter(ValueCondition condition, Visibility elseValue)
        {
            this.condition = condition;
            this.elseValue = elseValue;
        }

        /// <summary>
        /// The target type is ignored and a Visibility is always returned, so this converter only
        /// suits Visibility properties.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => condition.Evaluate(value) ? Visibility.Visible : elseValue;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }
}

/*
 * A XAML markup extension that turns a path and condition settings into a one-way Binding whose
 * converter evaluates a ValueCondition and returns Then or Else. ProvideValue copies the rule
 * properties into a new ValueCondition at that moment, so later changes to the extension do not
 * affect a binding it has already produced. ElementName takes precedence over Source, and with
 * neither set the binding uses the DataContext. ConvertBack returns Binding.DoNothing, so target
 * changes never flow back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// 바인딩 값에 대한 조건 — bool로 돌아가는 IValueConverter 없이 분기한다.
/// </summary>
/// <remarks>
/// <code>
/// Visibility="{Binding State, Converter={StaticResource NullToVisibilityConverter}}"
/// ⇒ Visibility="{enx:When State, Then=Visible, Else=Collapsed}"
/// </code>
/// Then/Else를 생략하면 조건 평가 결과(bool)를 대상 형식에 맞춰 사용한다.
/// 조건 종류는 <see cref="ValueCondition"/>을 참고한다.
/// </remarks>
[MarkupExtensionReturnType(typeof(object))]
public class WhenExtension : MarkupExtension
{
    public WhenExtension()
    {
    }

    public WhenExtension(string path)
    {
        Path = path;
    }

    /// <summary>
    /// Lets XAML treat the first positional argument, as in {enx:When State}, as Path.
    /// </summary>
    [ConstructorArgument("path")]
    public string? Path { get; set; }

    /// <summary>
    /// These rules are only copied into the ValueCondition; their meaning lives there.
    /// </summary>
    public object? Equal { get; set; }
    public object? NotEqual { get; set; }
    public object? In { get; set; }
    public object? Min { get; set; }
    public object? Max { get; set; }
    public object? HasFlag { get; set; }
    public bool Invert { get; set; }

    /// <summary>조건이 참일 때 사용할 값.</summary>
    public object? Then { get; set; }

    /// <summary>조건이 거짓일 때 사용할 값.</summary>
    public object? Else { get; set; }

    public string? ElementName { get; set; }
    public object? Source { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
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
        // OneWay matches a converter that cannot convert back.
        var binding = new Binding
        {
            Mode = BindingMode.OneWay,
            Converter = new WhenConverter(condition, Then, Else)
        };
        if (Path != null)
            binding.Path = new PropertyPath(Path);
        // The else-if ensures a WPF Binding never gets both ElementName and Source, which it does
        // not allow; Source is ignored when ElementName is set.
        if (ElementName != null)
            binding.ElementName = ElementName;
        else if (Source != null)
            binding.Source = Source;
        // Delegating to the Binding lets it decide what to return for the current target.
        return binding.ProvideValue(serviceProvider);
    }

    private sealed class WhenConverter : IValueConverter
    {
        private readonly ValueCondition condition;
        private readonly object? thenValue;
        private readonly object? elseValue;

        public WhenConverter(ValueCondition condition, object? thenValue, object? elseValue)
        {
            this.condition = condition;
            this.thenValue = thenValue;
            this.elseValue = elseValue;
        }

        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Evaluate already applies Invert.
            var met = condition.Evaluate(value);

            // Then/Else가 모두 생략되면 조건 평가 결과를 대상 타입으로 맞춰 돌려준다.
            if (thenValue == null && elseValue == null)
                return BindingValue.ToBooleanTarget(met, targetType, Visibility.Collapsed);

            // If only one of Then or Else is given, the missing branch is null. For example, with
            // Then=Visible, Else omitted, and a false condition, this falls back to the boolean
            // conversion with Collapsed.
            var candidate = met ? thenValue : elseValue;
            if (candidate == null)
                return BindingValue.ToBooleanTarget(met, targetType, Visibility.Collapsed);
            // A XAML string such as "Visible" is converted to the target type through its
            // TypeConverter; if conversion fails, ConvertTo returns the candidate unchanged.
            return ValueCondition.ConvertTo(candidate, targetType);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }
}

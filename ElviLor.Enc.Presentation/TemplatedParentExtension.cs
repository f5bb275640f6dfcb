/*
 * Markup extension that builds a Binding whose source is the templated parent of the element using
 * it, and copies over the mode, converter, converter parameter and string format. Path can be
 * given by position or by name and selects a property of that parent; when it is left out, the
 * parent itself is the value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// XAML에서 TemplatedParent 또는 그 프로퍼티를 바인딩하는 확장 마크업.
/// RelativeSource TemplatedParent 기반 Binding을 생성합니다.
/// </summary>
[MarkupExtensionReturnType(typeof(object))]
public class TemplatedParentExtension : MarkupExtension
{
    public BindingMode Mode { get; set; } = BindingMode.Default;

    public TemplatedParentExtension()
    {
    }

    public TemplatedParentExtension(string path)
    {
        Path = path;
    }

    [ConstructorArgument("path")]
    public string? Path { get; set; }

    public IValueConverter? Converter { get; set; }

    public object? ConverterParameter { get; set; }

    public string? StringFormat { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        var binding = new Binding
        {
            RelativeSource = RelativeSource.TemplatedParent,
            Mode = Mode,
            Converter = Converter,
            ConverterParameter = ConverterParameter,
            StringFormat = StringFormat,
        };

        if (Path is not null)
        {
            binding.Path = new PropertyPath(Path);
        }

        // Returning the Binding's own ProvideValue gives the same result as writing {Binding
        // RelativeSource={RelativeSource TemplatedParent}} by hand.
        return binding.ProvideValue(serviceProvider);
    }
}

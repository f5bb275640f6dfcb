using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// XAML에서 현재 요소 자체/프로퍼티를 바인딩하는 확장 마크업.
/// <para>
/// <see cref="Path"/>를 생략하면 현재 요소 자체를 바인딩합니다.
/// RelativeSource Self 기반 Binding을 생성합니다.
/// </para>
/// 사용 예:
/// {a:Self}
/// {a:Self Path=DataContext.Title}
/// </summary>
[MarkupExtensionReturnType(typeof(object))]
public class SelfExtension : MarkupExtension
{
    public BindingMode Mode { get; set; } = BindingMode.Default;

    public SelfExtension()
    {
    }

    public SelfExtension(string path)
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
            RelativeSource = RelativeSource.Self,
            Mode = Mode,
            Converter = Converter,
            ConverterParameter = ConverterParameter,
            StringFormat = StringFormat,
        };

        if (Path is not null)
        {
            binding.Path = new PropertyPath(Path);
        }

        return binding.ProvideValue(serviceProvider);
    }
}

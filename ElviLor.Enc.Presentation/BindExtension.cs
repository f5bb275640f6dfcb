using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// XAML에서 <see cref="State{T}.Value"/>를 직접 바인딩하는 확장 마크업.
/// <para>
/// <see cref="Path"/> 끝에 ".Value"를 붙여 바인딩하며, Path가 없으면 "Value"에 바인딩합니다.
/// </para>
/// 사용 예:
/// {b:Bind MyState}
/// {b:Bind IsEnabled, Mode=TwoWay}
/// </summary>
[MarkupExtensionReturnType(typeof(object))]
public class BindExtension : MarkupExtension
{
    public BindingMode Mode { get; set; } = BindingMode.Default;

    public BindExtension()
    {
    }

    public BindExtension(string path)
    {
        Path = path;
    }

    // {b:Bind SomeState} 단축형으로 전달되는 생성자 파라미터.
    // 끝에 "Value"를 붙여 {Binding SomeState.Value}를 만듭니다.
    [ConstructorArgument("path")]
    public string? Path { get; set; }

    public UpdateSourceTrigger UpdateSourceTrigger { get; set; } = UpdateSourceTrigger.Default;

    public int Delay { get; set; }

    /// <summary>
    /// Source 대신 ElementName으로 바인딩 원본을 지정합니다.
    /// ElementName이 지정되면 Source보다 우선합니다.
    /// </summary>
    public string? ElementName { get; set; }

    public object? Source { get; set; }

    public IValueConverter? Converter { get; set; }

    public object? ConverterParameter { get; set; }

    public string? StringFormat { get; set; }

    /// <summary>
    /// 바인딩 실패 시 Target에 설정할 값. null이면 설정하지 않습니다.
    /// </summary>
    public object? FallbackValue { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // "MyState" becomes "MyState.Value"; no Path binds "Value" on the DataContext.
        var binding = new Binding(string.IsNullOrEmpty(Path) ? "Value" : Path + ".Value")
        {
            Mode = Mode,
            UpdateSourceTrigger = UpdateSourceTrigger,
            Delay = Delay,
            Converter = Converter,
            ConverterParameter = ConverterParameter,
            StringFormat = StringFormat,
        };

        if (FallbackValue is not null)
        {
            binding.FallbackValue = FallbackValue;
        }

        if (ElementName is not null)
        {
            binding.ElementName = ElementName;
        }
        else if (Source is not null)
        {
            binding.Source = Source;
        }

        return binding.ProvideValue(serviceProvider);
    }
}

using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
/// XAML에서 상위 요소를 찾아 바인딩하는 RelativeSource FindAncestor 확장 마크업.
/// <para>
/// 사용 예:
/// {a:Ancestor ChooseNumberPickerControl, Path=DataContext}
/// {a:Ancestor ChooseNumberPickerControl, Path=IsEnabled}
/// </para>
/// 상위 체인의 요소(창, 호스트 컨트롤 등)까지 조회하므로
/// 화면 환경 상태를 바인딩하기 위한 용도입니다.
/// </summary>
[MarkupExtensionReturnType(typeof(object))]
public class AncestorExtension : MarkupExtension
{
    /// <summary>
    /// 상위 체인에서 N번째 AncestorType을 조회합니다 (기본 1 = 가장 가까운 상위).
    /// </summary>
    public int Level { get; set; } = 1;

    public BindingMode Mode { get; set; } = BindingMode.Default;

    public object FallbackValue { get; set; } = DependencyProperty.UnsetValue;


    public AncestorExtension()
    {
    }

    public AncestorExtension(Type ancestorType)
    {
        AncestorType = ancestorType;
    }

    /// <summary>
    /// 상위 체인에서 조회할 타입입니다. {a:Ancestor SomeType} 단축형으로 전달됩니다.
    /// </summary>
    [ConstructorArgument("ancestorType")]
    public Type? AncestorType { get; set; }

    public string? Path { get; set; }

    public IValueConverter? Converter { get; set; }

    public object? ConverterParameter { get; set; }

    public string? StringFormat { get; set; }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // AncestorType 필수 — 없으면 명시적으로 예외를 내게 하여 원인이 잘 보이도록 함
        if (AncestorType is null)
        {
            // Fails at XAML load instead of producing a binding that silently never resolves.
            throw new InvalidOperationException(
                "[AncestorExtension] AncestorType이 필요합니다.");
        }

        var binding = new Binding
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, AncestorType, Level),
            Mode = Mode,
            Converter = Converter,
            ConverterParameter = ConverterParameter,
            StringFormat = StringFormat,
            FallbackValue = FallbackValue
        };

        if (Path is not null)
        {
            binding.Path = new PropertyPath(Path);
        }

        // Delegating to Binding.ProvideValue lets it return itself inside templates and styles,
        // where the target is not yet known.
        return binding.ProvideValue(serviceProvider);
    }
}

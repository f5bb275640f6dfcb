using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     다중 변환기 하나와 그 뒤의 단일 변환기 실행 흐름을 이어 붙이는 컨테이너입니다. 다중 변환기가 여러 값을
///     하나로 만들고, 이어지는 단일 변환기가 그 결과를 차례로 다듬습니다. 어느 단계의
///     Binding.DoNothing 결과도 그대로 전달합니다.
/// </summary>
[ContentProperty(nameof(Converters))]
public class MultiConverterChain : MultiConverterBase<MultiConverterChain>
{
    /// <summary>
    ///     다중 값을 최종 결과 또는 단일 변환기 실행 흐름의 입력으로 바꾸는 한 개의 변환기.
    /// </summary>
    public IMultiValueConverter? MultiConverter { get; set; }

    /// <summary>
    ///     이어서 적용할 단일 변환기 목록입니다. 앞 단계의 결과를 뒤 단계의 입력으로 넘기고, 마지막 단계에만 대상
    ///     형식을 적용합니다 (ConverterChain 의 단일 변환기 체인과 같은 흐름).
    /// </summary>
    public Collection<IValueConverter> Converters { get; } = [];

    /// <inheritdoc />
    public override object? Convert(object?[] values, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // Without a multi converter, the target keeps its value.
        if (this.MultiConverter is null)
            return Binding.DoNothing;

        // With no follow-up converters, the multi converter receives the real target type
        // directly.
        var converterTargetType = this.Converters.Count == 0 ? targetType : typeof(object);
        var value = this.MultiConverter.Convert(values, converterTargetType, parameter, culture);
        for (var i = 0; i < this.Converters.Count; i++)
        {
            // Checked before each step, so a DoNothing from any earlier stage ends the chain; a
            // DoNothing from the last step is returned as is.
            if (value == Binding.DoNothing)
                return Binding.DoNothing;

            var nextTargetType = i == this.Converters.Count - 1 ? targetType : typeof(object);
            value = this.Converters[i].Convert(value, nextTargetType, parameter, culture);
        }

        return value;
    }
}

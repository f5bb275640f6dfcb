using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     변환기 실행 흐름을 순서대로 적용하고 되돌립니다. 주로 경계 클램프, 숫자를 상태 문구로 바꾸는 조건 선택,
///     null 기본값처럼 표준 변환기 하나에 맡기기 어려운 변환을 표현할 때 사용합니다. 앞 단계의
///     Binding.DoNothing 결과는 이후 변환기를 호출하지 않고 그대로 전달합니다.
/// </summary>
[ContentProperty(nameof(Converters))]
public class ConverterChain : MarkupConverterExtension<ConverterChain>
{
    /// <summary>
    ///     순서대로 적용할 변환기 목록. XAML 내용 속성입니다.
    /// </summary>
    public Collection<IValueConverter> Converters { get; } = [];

    /// <inheritdoc />
    public override object? Convert(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // 바인딩 대상 형식은 마지막 변환기에만 적용하고, 중간 단계는 object로 넘깁니다.
        for (var i = 0; i < this.Converters.Count; i++)
        {
            // Example with three converters: the first two get object and only the third gets the
            // binding's targetType.
            var intermediateType = i == this.Converters.Count - 1 ? targetType : typeof(object);
            value = this.Converters[i].Convert(value, intermediateType, parameter, culture);
            // A converter that returns DoNothing stops the chain so later steps never see the
            // sentinel as input.
            if (value == Binding.DoNothing)
                return Binding.DoNothing;
        }

        return value;
    }

    /// <inheritdoc />
    public override object? ConvertBack(object? value, Type targetType, object? parameter,
        CultureInfo culture)
    {
        // 양방향 바인딩에서는 표시용으로 만든 순서의 역순으로 되돌립니다.
        for (var i = this.Converters.Count - 1; i >= 0; i--)
        {
            // Reverse pass: the first converter, which runs last here, gets the source type, and
            // the others get object.
            var intermediateType = i == 0 ? targetType : typeof(object);
            value = this.Converters[i].ConvertBack(value, intermediateType, parameter, culture);
            if (value == Binding.DoNothing)
                return Binding.DoNothing;
        }

        return value;
    }
}

using System.Globalization;
using System.Windows.Data;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     다중 바인딩 변환기의 베이스 클래스. 되돌릴 수 없는 변환이므로 ConvertBack 은 원본을 갱신하지 않습니다.
///     Convert 본문은 각 파생 형식이 가집니다.
/// </summary>
/// <typeparam name="T">
///     MarkupMultiConverterExtension 이 생성하는 자기 파생 형식입니다.
/// </typeparam>
public abstract class MultiConverterBase<T> : MarkupMultiConverterExtension<T>
    where T : class, new()
{
    /// <summary>
    ///     각 대상 자리에 Binding.DoNothing 을 채워 원본 바인딩을 갱신하지 않도록 합니다.
    /// </summary>
    public override object[] ConvertBack(object value, System.Type[] targetTypes,
        object? parameter, CultureInfo culture)
    {
        // There must be one DoNothing per source so the array length matches the bindings the
        // engine expects.
        var array = new object[targetTypes.Length];
        for (var i = 0; i < array.Length; i++)
            array[i] = System.Windows.Data.Binding.DoNothing;
        return array;
    }
}

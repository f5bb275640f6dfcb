using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElviLor.Enc.Presentation.Converters {
    /// <summary>
    /// 숫자 타입(byte/sbyte/short/ushort/int/uint/long/ulong/float/double/decimal) 에 대해
    /// 지정된 최대/최소 범위 내로 값을 제한하는 컨버터를 제공한다.
    /// TwoWay 바인딩에서는 사용자 입력 문자열에도 적용이 가능하다.
    /// </summary>
    public class NumericLimitConverter : MarkupConverterExtension<NumericLimitConverter> {
        /// <summary>
        /// A limit that is not set does not limit: Minimum defaults to decimal.MinValue and Maximum
        /// to decimal.MaxValue.
        /// </summary>
        public decimal Minimum { get; set; } = decimal.MinValue;
        public decimal Maximum { get; set; } = decimal.MaxValue;

        public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // These binding sentinels pass through unchanged, while DBNull becomes null.
            if (value == null || value == DependencyProperty.UnsetValue || value == Binding.DoNothing) {
                return value;
            }

            if (value == DBNull.Value) {
                return null;
            }

            // 값의 타입 기준 처리
            var typeCode = System.Convert.GetTypeCode(value);
            // 숫자 타입 검사 및 변환
            switch (typeCode) {
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    if (value.ToNullable<decimal>() is not { } decimalValue) {
                        // NaN, infinities and numbers beyond decimal's range pass through
                        // unclamped instead of becoming 0.
                        return value;
                    }
                    var clampedValue = Clamp(decimalValue);
                    // The result takes the source value's type, not targetType. For example, int
                    // 150 with Maximum 100 returns int 100. Limits outside the source type's range
                    // make ChangeType throw OverflowException.
                    return System.Convert.ChangeType(clampedValue, typeCode, culture);
                default:
                    break;
            }

            // Non-numeric values yield UnsetValue, so the binding falls back.
            return DependencyProperty.UnsetValue;
        }

        public override object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) {
            // TextBox 등 문자열 소스 대응
            if (value is string s) {
                // The culture's separators apply, and NumberStyles.Number accepts a sign, a
                // decimal point and thousands separators but no exponent. Unparsable text leaves
                // the source unchanged.
                if (!decimal.TryParse(s, NumberStyles.Number, culture, out var parsed)) {
                    return Binding.DoNothing;
                }

                // The clamped number takes the source's type, so an int source receives an int.
                return System.Convert.ChangeType(Clamp(parsed), Nullable.GetUnderlyingType(targetType) ?? targetType, culture);
            }
            return Convert(value, targetType, parameter, culture);
        }

        /// <summary>
        /// Maximum is applied before Minimum, so if Minimum exceeds Maximum the result is Minimum.
        /// For example, Min 10, Max 5 and value 7 give 5, then 10.
        /// </summary>
        private decimal Clamp(decimal value) {
            if (value > Maximum) {
                value = Maximum;
            }

            if (value < Minimum) {
                value = Minimum;
            }
            return value;
        }
    }
}

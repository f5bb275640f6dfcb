using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// 값 변환 확장 메서드.
	/// <c>.To&lt;T&gt;()</c> / <c>.ToNullable&lt;T&gt;()</c> / <c>TryConvert</c> 제공.
	/// </summary>
	public static class ConverterExtensions
    {
        /// <summary>값을 지정 타입으로 변환하며, 변환에 실패할 경우 기본값 또는 변환 대상 타입의 기본값을 반환합니다.</summary>
        /// <typeparam name="T">변환할 대상 타입.</typeparam>
        /// <param name="value">원본 값.</param>
        /// <param name="defaultValue">실패할 경우 사용할 기본값.</param>
        /// <param name="formatProvider">(선택 사항) 변환 시 사용할 서식 공급자.</param>
        /// <returns>변환된 값 혹은 기본값.</returns>
        public static T To<T>(this object value, T defaultValue = default, IFormatProvider formatProvider = null)
            where T : struct
        {
            // A null value never reaches Convert, so it yields defaultValue rather than throwing.
            if (value == null)
            {
                return defaultValue;
            }

            try
            {
                // ChangeType needs IConvertible and rounds to nearest even when narrowing: 2.5
                // becomes 2 and 3.5 becomes 4 for int. A null formatProvider parses strings with
                // the current culture.
                return (T)(Convert.ChangeType(value, typeof(T), formatProvider));
            }
            catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException or ArgumentException)
            {
                // Overflow lands here too: 300 converted to byte returns defaultValue. Any other
                // exception type still propagates.
                return defaultValue;
            }
        }

        /// <summary>값을 지정 타입으로 변환하며, 변환에 실패할 경우 null을 반환합니다.</summary>
        /// <typeparam name="T">변환할 대상 타입(구조체).</typeparam>
        /// <param name="value">원본 값.</param>
        /// <param name="formatProvider">(선택 사항) 변환 시 사용할 서식 공급자.</param>
        /// <returns>변환된 값 혹은 null.</returns>
        public static T? ToNullable<T>(this object value, IFormatProvider formatProvider = null) where T : struct
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                // Null marks a failed conversion, so a genuine zero stays distinguishable, which
                // To<T> cannot offer.
                return (T)(Convert.ChangeType(value, typeof(T), formatProvider));
            }
            catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException or ArgumentException)
            {
                return null;
            }
        }

        /// <summary>값을 지정 타입으로 변환을 시도하며, 성공 시 true와 함께 결과를 반환합니다.</summary>
        /// <typeparam name="T">변환할 대상 타입.</typeparam>
        /// <param name="value">원본 값.</param>
        /// <param name="result">변환 결과 (실패 시 기본값).</param>
        /// <param name="formatProvider">(선택 사항) 변환 시 사용할 서식 공급자.</param>
        /// <returns>변환 성공 시 true, 실패 시 false.</returns>
        public static bool TryConvert<T>(this object value, out T result, IFormatProvider formatProvider = null)
            where T : struct
        {
            // result is set before any check, so every false return leaves it at default.
            result = default;
            if (value == null)
            {
                return false;
            }

            try
            {
                result = (T)(Convert.ChangeType(value, typeof(T), formatProvider));
                return true;
            }
            catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException or ArgumentException)
            {
                return false;
            }
        }
    }
}

using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ElviLor.Enc.Presentation
{
	/// <summary>
	/// CSV로 내보낼 열의 정의입니다.
	/// 추출 함수는 헤더에 대응하는 원본 객체의 값을 반환하는 WPF 의존성이 없는 함수여야 합니다.
	/// (문자열 서식화된 표시 값이 아닌 원본 속성을 반환 → <see cref="CsvExporter.ToCsv{T}"/>가 invariant 문화권으로 문자열화).
	/// </summary>
	public sealed class CsvColumn<T>
	{
		public CsvColumn(string header, System.Func<T, object?> selector)
		{
			Header = header ?? throw new System.ArgumentNullException(nameof(header));
			Selector = selector ?? throw new System.ArgumentNullException(nameof(selector));
		}

		public string Header { get; }
		public System.Func<T, object?> Selector { get; }
	}

	/// <summary>
	/// <see cref="CsvColumn{T}"/>로 정의한 열 구성 그대로 항목을 CSV 텍스트로 내보냅니다.
	/// 별도의 리플렉션 없이, 열 정의 안의 <see cref="System.Func{T,Object}"/>로 원본 값을 가져옵니다.
	/// </summary>
	/// <remarks>
	/// 셀 값은 원본 객체의 값을 invariant culture로 문자열화해 기록합니다.
	/// 필드에 ',', 줄바꿈 문자('\n', '\r') 또는 따옴표(")가 포함되면 따옴표로 감싸고, 따옴표는 ""로 이스케이프합니다.
	/// </remarks>
	public static class CsvExporter
	{
		private static readonly char[] EscapeTriggers = ['"', ',', '\r', '\n'];

		/// <summary>
		/// 열 정의그대로 CSV 텍스트를 생성합니다.
		/// </summary>
		public static string ToCsv<T>(IEnumerable<T> items, IReadOnlyList<CsvColumn<T>> columns)
		{
			using var writer = new StringWriter(CultureInfo.InvariantCulture);
			Write(writer, items, columns);
			return writer.ToString();
		}

		/// <inheritdoc cref="ToCsv{T}(IEnumerable{T}, IReadOnlyList{CsvColumn{T}})"/>
		public static void Write<T>(TextWriter writer, IEnumerable<T> items, IReadOnlyList<CsvColumn<T>> columns)
		{
			if (writer == null) throw new System.ArgumentNullException(nameof(writer));
			if (items == null) throw new System.ArgumentNullException(nameof(items));
			if (columns == null || columns.Count == 0) throw new System.ArgumentException("열 정의가 하나 이상 필요합니다.", nameof(columns));

			var line = new StringBuilder();
			for (int i = 0; i < columns.Count; i++)
			{
				// Headers are escaped like data, so a header containing a comma is quoted.
				AppendField(line, columns[i].Header, i > 0);
			}

			// WriteLine appends the writer's NewLine, which for StringWriter defaults to
			// Environment.NewLine.
			writer.WriteLine(line);

			// items is enumerated once, row by row, so a lazy sequence runs its selectors during
			// the write.
			foreach (var item in items)
			{
				line.Clear();
				for (int i = 0; i < columns.Count; i++)
				{
					var value = columns[i].Selector(item);
					// Invariant culture writes 1.5 as "1.5", never "1,5", so numbers do not
					// collide with the separator. Null becomes an empty field.
					AppendField(line, System.Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty, i > 0);
				}
				writer.WriteLine(line);
			}
		}

		/// <summary>
		/// 필드 문자열을 이스케이프합니다.
		/// </summary>
		public static string EscapeField(string value)
		{
			// value must not be null. Example: a"b becomes "a""b" and 1,2 becomes "1,2". Fields
			// without triggers, including those with leading spaces, pass through unquoted.
			if (value.IndexOfAny(EscapeTriggers) < 0)
			{
				return value;
			}

			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}

		private static void AppendField(StringBuilder line, string value, bool needsSeparator)
		{
			if (needsSeparator)
			{
				line.Append(',');
			}

			line.Append(EscapeField(value));
		}
	}
}

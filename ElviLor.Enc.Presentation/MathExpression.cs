using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;

namespace ElviLor.Enc.Presentation;

/// <summary>
///     값 위치 참조와 네 가지 산술 연산 및 괄호를 표현하는 수식 평가기.
/// </summary>
internal static class MathExpression
{
    // 식 문자열을 키로 토큰화 결과를 캐시한다. 캐시된 토큰 목록은 읽기만 하므로 여러 스레드에서 함께 써도 된다.
    private static readonly ConcurrentDictionary<string, IReadOnlyList<string>> TokenCache = new();

    /// <summary>
    ///     값 위치 참조와 네 가지 산술 연산 및 괄호를 평가합니다.
    ///     해석할 수 없는 식은 <see cref="FormatException" />을 던집니다.
    /// </summary>
    public static double Evaluate(string expression, Func<int, double> valueProvider)
    {
        // 같은 식 문자열은 한 번만 토큰화한다.
        var tokens = TokenCache.GetOrAdd(expression, Tokenize);
        // Tokens left after a complete expression make it unreadable: "1 2" and "x*2)" throw.
        var position = 0;
        var result = ParseExpression(tokens, ref position, valueProvider);
        if (position < tokens.Count)
            throw new FormatException("[MathExpression] 식 뒤에 해석할 수 없는 토큰이 있습니다: " + tokens[position]);

        return result;
    }

    /// <summary>
    ///     결과를 대상 숫자 형식으로 변환합니다. 정수 대상에는 반올림 값을, double·object 대상에는 값을 그대로,
    ///     나머지 대상에는 InvariantCulture 로 변환한 값을 반환합니다. nullable 대상은 그 기반 형식으로 변환합니다.
    /// </summary>
    public static object ConvertNumber(double result, Type targetType)
    {
        targetType = Nullable.GetUnderlyingType(targetType) ?? targetType;
        // ToInt32 rounds to even like Math.Round: 2.5 becomes 2 and 3.5 becomes 4. NaN, infinities
        // and numbers beyond int's range throw OverflowException instead of becoming some int.
        if (targetType == typeof(int))
            return System.Convert.ToInt32(result);

        // Other target types use ChangeType, which throws InvalidCastException for types it cannot
        // convert to, and OverflowException for a number they cannot hold.
        return targetType == typeof(double) || targetType == typeof(object)
            ? result
            : System.Convert.ChangeType(result, targetType, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Digits and dots form one token, so "1.2.3" becomes a single token that later fails to parse;
    /// every other character becomes a one-character token, so "xy" becomes "x" and "y".
    /// </summary>
    private static IReadOnlyList<string> Tokenize(string expression)
    {
        var tokens = new List<string>();
        var index = 0;
        while (index < expression.Length)
        {
            var c = expression[index];
            if (char.IsWhiteSpace(c))
            {
                index++;
            }
            else if (char.IsDigit(c) || c == '.')
            {
                var start = index;
                while (index < expression.Length && (char.IsDigit(expression[index]) ||
                                                     expression[index] == '.'))
                    index++;

                tokens.Add(expression.Substring(start, index - start));
            }
            else
            {
                tokens.Add(c.ToString());
                index++;
            }
        }

        return tokens;
    }

    /// <summary>
    /// Handles + and -, left-associative: "8-3-2" gives 3.
    /// </summary>
    private static double ParseExpression(IReadOnlyList<string> tokens, ref int position,
        Func<int, double> valueProvider)
    {
        var value = ParseTerm(tokens, ref position, valueProvider);
        while (position < tokens.Count && (tokens[position] == "+" || tokens[position] == "-"))
        {
            var op = tokens[position++];
            var right = ParseTerm(tokens, ref position, valueProvider);
            value = op == "+" ? value + right : value - right;
        }

        return value;
    }

    /// <summary>
    /// * / and % bind tighter than + and -: "2+3*4" gives 14. Division by zero follows double rules
    /// and gives infinity or NaN rather than throwing.
    /// </summary>
    private static double ParseTerm(IReadOnlyList<string> tokens, ref int position,
        Func<int, double> valueProvider)
    {
        var value = ParseFactor(tokens, ref position, valueProvider);
        while (position < tokens.Count &&
               (tokens[position] == "*" || tokens[position] == "/" || tokens[position] == "%"))
        {
            var op = tokens[position++];
            var right = ParseFactor(tokens, ref position, valueProvider);
            value = op switch
            {
                "*" => value * right,
                "/" => value / right,
                _ => value % right
            };
        }

        return value;
    }

    private static double ParseFactor(IReadOnlyList<string> tokens, ref int position,
        Func<int, double> valueProvider)
    {
        if (position >= tokens.Count)
            throw new FormatException("[MathExpression] 식이 완전하지 않습니다.");

        var token = tokens[position++];
        // Unary minus applies to the next factor only, so "-2*3" gives -6.
        if (token == "-")
            return -ParseFactor(tokens, ref position, valueProvider);

        if (token == "(")
        {
            var value = ParseExpression(tokens, ref position, valueProvider);
            if (position >= tokens.Count || tokens[position++] != ")")
                throw new FormatException("[MathExpression] 괄호가 닫히지 않았습니다.");

            return value;
        }

        if (token == "{")
        {
            // Requires the form "{", digits, "}"; signs or spaces inside the braces fail because
            // of NumberStyles.None.
            if (position + 1 >= tokens.Count ||
                !int.TryParse(tokens[position], NumberStyles.None, CultureInfo.InvariantCulture,
                    out var index) ||
                tokens[position + 1] != "}")
                throw new FormatException("[MathExpression] 값 참조 형식은 {n}입니다.");

            position += 2;
            return valueProvider(index);
        }

        // x 는 {0} 과 같다.
        if (string.Equals(token, "x", StringComparison.OrdinalIgnoreCase))
            return valueProvider(0);

        // The tokenizer keeps only digits and dots together, so exponents and thousands separators
        // cannot reach this parse as one token.
        if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
            throw new FormatException("[MathExpression] 알 수 없는 토큰입니다: " + token);

        return number;
    }
}

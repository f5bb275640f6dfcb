/*
 * Checks MathExpression.Evaluate for precedence, left-to-right evaluation, unary minus, value
 * references and FormatException on input it cannot read. Also checks ConvertNumber's rounding and
 * overflow.
 */
namespace ElviLor.Enc.Presentation.Tests;

public class MathExpressionTests
{
    /// <summary>
    /// Value indexes read from the params array, so {1} is the second value and x the first.
    /// </summary>
    private static double Evaluate(string expression, params double[] values)
        => MathExpression.Evaluate(expression, index => values[index]);

    [Theory]
    [InlineData("2+3*4", 14)]
    [InlineData("(2+3)*4", 20)]
    [InlineData("8-3-2", 3)]
    [InlineData("7%4/2", 1.5)]
    [InlineData("-2*3", -6)]
    [InlineData("-(1+2)", -3)]
    public void OperatorsFollowPrecedenceParenthesesAndUnaryMinus(string expression, double expected)
    {
        Assert.Equal(expected, Evaluate(expression));
    }

    [Fact]
    public void ValueReferencesReadTheProvidedValues()
    {
        // Trace: {1} is 5 and x is 3, so 5*2+3 is 13; the next case shows X matches regardless of
        // case.
        Assert.Equal(13, Evaluate("{1}*2+x", 3, 5));
        Assert.Equal(6, Evaluate("X*2", 3));
    }

    [Theory]
    [InlineData("")]
    [InlineData("1+")]
    [InlineData("(1+2")]
    [InlineData("{a}")]
    [InlineData("1.2.3")]
    [InlineData("y")]
    [InlineData("1 2")]
    [InlineData("x*2)")]
    [InlineData("1,000")]
    public void UnreadableExpressionThrowsFormatException(string expression)
    {
        Assert.Throws<FormatException>(() => Evaluate(expression, 5));
    }

    [Fact]
    public void ConvertNumberTakesNullableTargetsAndRefusesANumberAnIntCannotHold()
    {
        // 2.6 rounds to 3 for a nullable int target instead of truncating to 2.
        Assert.Equal(3, MathExpression.ConvertNumber(2.6, typeof(int?)));
        // NaN has no int value, so the conversion throws instead of returning a default.
        Assert.Throws<OverflowException>(() => MathExpression.ConvertNumber(double.NaN, typeof(int)));
    }
}

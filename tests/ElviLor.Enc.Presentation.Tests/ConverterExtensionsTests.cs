/*
 * Checks the To, ToNullable and TryConvert extensions, and their fallback to the type's default or
 * a given value when conversion fails.
 */
using System.Globalization;

namespace ElviLor.Enc.Presentation.Tests;

public class ConverterExtensionsTests
{
    [Fact]
    public void ConvertibleValuesConvertAndOthersFallBack()
    {
        Assert.Equal(12, "12".To<int>(formatProvider: CultureInfo.InvariantCulture));
        Assert.Equal(2, 2.5.To<int>());
        Assert.Equal(-1, "x".To(-1));
        Assert.Equal(7, ((object?)null)!.To(7));
        // 300 does not fit in a byte, so the fallback 0 comes back instead of a wrapped value.
        Assert.Equal(0, 300.To<byte>());

        Assert.Equal(1.5, "1.5".ToNullable<double>(CultureInfo.InvariantCulture));
        Assert.Null(new object().ToNullable<int>());

        Assert.True("0".TryConvert<int>(out var zero));
        Assert.Equal(0, zero);
        // A failed TryConvert returns false and leaves the out value at its default.
        Assert.False("abc".TryConvert<int>(out var failed));
        Assert.Equal(0, failed);
    }
}

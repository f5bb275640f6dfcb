/*
 * Checks that CsvExporter.ToCsv writes a header from the column names and quotes any field holding
 * a comma, quote or newline, doubling inner quotes. A null becomes an empty field and numbers are
 * written in invariant format. An empty column list is rejected.
 */
using System.Globalization;

namespace ElviLor.Enc.Presentation.Tests;

public class CsvExporterTests
{
    [Fact]
    public void WritesHeaderQuotedFieldsAndInvariantNumbers()
    {
        var culture = CultureInfo.CurrentCulture;
        // A culture that writes decimals with a comma shows that numbers still come out as 1.5,
        // not 1,5. The finally block restores the culture so other tests are not affected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var rows = new[] { ("a,b", 1.5), ("say \"hi\"", 2.0), ("two\nlines", -0.25), (null as string, 3.0) };
            var csv = CsvExporter.ToCsv(rows,
            [
                new CsvColumn<(string? Text, double Number)>("Text, quoted", r => r.Text),
                new CsvColumn<(string? Text, double Number)>("Number", r => r.Number),
            ]);

            var nl = Environment.NewLine;
            Assert.Equal(
                $"\"Text, quoted\",Number{nl}\"a,b\",1.5{nl}\"say \"\"hi\"\"\",2{nl}\"two\nlines\",-0.25{nl},3{nl}",
                csv);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void NoColumnsIsRejected()
    {
        Assert.Throws<ArgumentException>(() => CsvExporter.ToCsv(new[] { 1 }, Array.Empty<CsvColumn<int>>()));
    }
}

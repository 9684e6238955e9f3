/*
 * Checks the static Convert helpers: tolerant number and date parsing, text cleanup, number
 * strings with a fixed '.' point, epoch seconds, SQL literals, rounding quantities to a step, and
 * HSV colours. Each test compares exact results for fixed inputs, recording each helper's rules on
 * signs, separators and null input.
 */
using System.Drawing;
using Xunit;
using static CydaRio.Convert;
using static CydaRio.Convert.RoundQty_Metods;

namespace CydaRio.Tests;

public class ConvertTests
{
    [Fact]
    public void Str2DblReadsEachDigitMode()
    {
        // Quotes, spaces, $ and a currency word are dropped; in these inputs the last separator is
        // the decimal point, and a trailing minus makes the value negative.
        Assert.Equal(1234.56, Str2Dbl("\" 1.234,56 PLN\""));
        Assert.Equal(-12.5, Str2Dbl("$12,50-?"));
        Assert.Equal(1234.5, Str2Dbl("1,234.5"));
        // ThreeDigitsAfterPoint_Always gives 1234.567 for 1.234,567 and still 1234.56 for
        // 1,234.56; NoDigitsAfterPoint drops every separator, so 1.234,00 becomes 123400; mode
        // value 1 throws ArgumentException.
        Assert.Equal(1234.567, Str2Dbl("1.234,567", Str2Dbl_Digits.ThreeDigitsAfterPoint_Always));
        Assert.Equal(1234.56, Str2Dbl("1,234.56", Str2Dbl_Digits.ThreeDigitsAfterPoint_Always));
        Assert.Equal(123400, Str2Dbl("1.234,00", Str2Dbl_Digits.NoDigitsAfterPoint));
        Assert.Throws<ArgumentException>(() => Str2Dbl("1", (Str2Dbl_Digits)1));
    }

    [Fact]
    public void Str2DateReadsEachFormat()
    {
        var d = new DateTime(2024, 3, 15);
        // Accepts dd.MM.yyyy, dd-MM-yy, M/d/yyyy and quoted yyyy-MM-dd; only dashes and spaces
        // give null, and a one-digit month in the dotted form throws.
        Assert.Equal(d, Str2Date("15.03.2024"));
        Assert.Equal(d, Str2Date("15-03-24"));
        Assert.Equal(d, Str2Date("3/15/2024"));
        Assert.Equal(d, Str2Date("\"2024-03-15\""));
        Assert.Null(Str2Date("  -  "));
        Assert.Throws<FormatException>(() => Str2Date("15.3.2024"));
    }

    [Fact]
    public void TextAndNumberConversions()
    {
        // Splits on ';' and ',', drops empty items and line breaks, and joins the rest with ", ";
        // empty input gives null.
        Assert.Equal("a, b, c", Str2CommaStr("a; b,,c\r\n"));
        Assert.Null(Str2CommaStr(""));
        Assert.Equal("*jeden*dwa*złotych*piec*zero*groszy", Slownie(12.5));
        // Both write '.' as decimal point; a digit count fixes the decimals, without one Dec2Str
        // keeps the decimal's own scale (2.50), and null gives an empty string.
        Assert.Equal("1234.50", Dbl2Str(1234.5, 2));
        Assert.Equal("0.1", Dbl2Str(0.1));
        Assert.Equal("", Dbl2Str(null));
        Assert.Equal("1234.5", Dec2Str(1234.5m, 1));
        Assert.Equal("2.50", Dec2Str(2.50m));
        Assert.Equal("", Dec2Str(null));

        // Seconds and milliseconds count from 1970-01-01, so one day is 86400 seconds.
        Assert.Equal(86400, new DateTime(1970, 1, 2).DateToSec());
        Assert.Equal(new DateTime(1970, 1, 2), DateFromSec(86400));
        Assert.Equal(86400500, new DateTime(1970, 1, 2, 0, 0, 0, 500).DateToMilliSec());
        Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, 500), DateFromMilliSec(86400500));

        Assert.Equal("a-b", NameToFileName("a/b"));
        Assert.Equal("application/pdf", FileName2MimeType("x.PDF"));
        Assert.Equal("Zazolc gesla jazn ZZCNASLEO", Polish2NonPolish("Zażółć gęślą jaźń ŻŹĆŃĄŚŁĘÓ"));
        Assert.Null(Empty2Null(""));
        Assert.Equal("a", Empty2Null("a"));

        string n = null;
        // Only a stand-alone run of digits counts: 12x is passed over and 34 is found, while "a1
        // b2" has none and returns false.
        Assert.True(FindFirstInteger("abc 12x 34 5", ref n));
        Assert.Equal("34", n);
        Assert.False(FindFirstInteger("a1 b2", ref n));
    }

    [Fact]
    public void SqlAndUsaStrings()
    {
        var d = new DateTime(2024, 3, 5, 14, 7, 9);
        Assert.Equal("3/5/2024", Date2USAStr(d));
        Assert.Equal("", Date2USAStr(null));
        // Text is quoted with its apostrophes doubled, and null becomes the SQL word null.
        Assert.Equal("'O''Brien'", Str2SQLStr("O'Brien"));
        Assert.Equal("null", Str2SQLStr(null));
        Assert.Equal("1.50", Dbl2SQLStr(1.5, 2));
        Assert.Equal("null", Dbl2SQLStr(null));
        // Date parts are written without zero padding, and a date of 1 January of year 1 keeps its
        // time on 1899-12-30.
        Assert.Equal(" CONVERT(DATETIME, '2024-3-5 14:7:9', 120) ", Date2SQLStr(d));
        Assert.Equal(" CONVERT(DATETIME, '1899-12-30 14:7:9', 120) ", Date2SQLStr(new DateTime(1, 1, 1, 14, 7, 9)));
        Assert.Equal("null", Date2SQLStr(null));
        Assert.Equal(" '2024-3-5 14:7:9' ", Date2YMDSQLStr(d));
        Assert.Equal(" '1899-12-30 14:7:9' ", Date2YMDSQLStr(new DateTime(1, 1, 1, 14, 7, 9)));
        Assert.Equal("null", Date2YMDSQLStr(null));
    }

    [Fact]
    public void TryDateParseWithAndWithoutTime()
    {
        // The bool allows a time of day: without it a time makes the parse fail, and slash dates
        // fail either way.
        Assert.True(TryDateParse("2021-11-1", out var d, false));
        Assert.Equal(new DateTime(2021, 11, 1), d);
        Assert.True(TryDateParse("2021-11-11 16:39", out d, true));
        Assert.Equal(new DateTime(2021, 11, 11, 16, 39, 0), d);
        Assert.True(TryDateParse("2021-11-11 16:39:22", out d, true));
        Assert.Equal(22, d.Second);
        Assert.False(TryDateParse("2021-11-11 16:39", out _, false));
        Assert.False(TryDateParse("11/11/2021", out _, true));
    }

    [Fact]
    public void RoundQtyForEveryMethod()
    {
        // With step 5, round_up goes away from zero (-7 to -10), nearest sends 7 to 5 and 8 to 10,
        // the except_to_0 methods lift 2 to 5 yet leave 0 at 0, and round_down goes toward zero
        // (-9 to -5).
        Assert.Equal([10, -10, 5], new[] { 7, -7, 5 }.Select(q => RoundQty(q, 5, round_up)));
        Assert.Equal([5, 10, 0], new[] { 7, 8, 2 }.Select(q => RoundQty(q, 5, round_to_nearest)));
        Assert.Equal([5, -5, 0, 10], new[] { 2, -2, 0, 8 }.Select(q => RoundQty(q, 5, round_to_nearest_except_to_0)));
        Assert.Equal([5, 5, 10], new[] { 2, 9, 12 }.Select(q => RoundQty(q, 5, round_down_except_to_0)));
        Assert.Equal([0, 5, -5], new[] { 2, 9, -9 }.Select(q => RoundQty(q, 5, round_down)));
        Assert.Equal("Unknown RoundQty metod: 9", Assert.Throws<ApplicationException>(() => RoundQty(1, 5, (RoundQty_Metods)9)).Message);
    }

    [Fact]
    public void HsvColours()
    {
        // Hue is in degrees, saturation and value in percent; zero saturation gives a grey at the
        // value's brightness.
        Assert.Equal(Color.FromArgb(255, 0, 0), HSVtoColor(0, 100, 100));
        Assert.Equal(Color.FromArgb(128, 255, 128), HSVtoColor(120, 50, 100));
        Assert.Equal(Color.FromArgb(128, 128, 128), HSVtoColor(200, 0, 50));
        Assert.Equal("#0000FF", HSVtoHtml(240, 100, 100));
        Assert.Equal("#FF00FF", HSVtoHtml(300, 100, 100));
        // The five-argument form maps the value within min..max onto the hue range: 5 in 0..10
        // gives hue 60, yellow, 20 is held at hue 120, and null or min equal to max gives white.
        Assert.Equal("#FFFF00", HSVtoHtml(5m, 0m, 10m, 0, 120));
        Assert.Equal("#00FF00", HSVtoHtml(20m, 0m, 10m, 0, 120));
        Assert.Equal("#ffffff", HSVtoHtml(null, 0m, 10m, 0, 120));
        Assert.Equal("#ffffff", HSVtoHtml(5m, 3m, 3m, 0, 120));
    }
}

/*
 * Checks small helpers: AsyncAutoResetEvent, hashes over joined fields from CRC, date, time span
 * and nullable sum extensions, the placeholder replacement of EmailBodyHelper, host name lookup
 * and string extensions. Each test pins down edge cases such as nulls, clamped lengths and weeks
 * starting on Monday.
 */
using System.Security.Cryptography;
using System.Text;
using Xunit;
using static CydaRio.EmailBodyHelper.EmailPlaceholder.Types;

namespace CydaRio.Tests;

public class HelperTests
{
    [Fact]
    public async Task AsyncAutoResetEventReleasesOneWaiterPerSet()
    {
        var ev = new AsyncAutoResetEvent();
        ev.Set();
        // Sets do not add up: two Sets free only the next waiter, and later waiters queue and are
        // released one per Set, in order.
        ev.Set();
        Assert.True(ev.WaitAsync().IsCompleted);
        var first = ev.WaitAsync();
        var second = ev.WaitAsync();
        Assert.False(first.IsCompleted);

        ev.Set();
        await first;
        Assert.False(second.IsCompleted);
        ev.Set();
        await second;
        Assert.False(ev.WaitAsync().IsCompleted);
    }

    [Fact]
    public void CalcCRCHashesTheJoinedFieldsAndKey()
    {
        var fields = new List<string> { "a", null, "c" };
        string Hex(byte[] b) => System.Convert.ToHexStringLower(b);
        var md5 = Hex(MD5.HashData(Encoding.UTF8.GetBytes("a||c|key")));
        var sha = Hex(SHA256.HashData(Encoding.UTF8.GetBytes("a||c|key")));

        // CalcCRC joins the fields with the separator, null as empty, adds the separator and the
        // key, and hashes the UTF-8 bytes into lower-case hex, here of "a||c|key".
        Assert.Equal(md5, CRC.CalcCRC(fields, "key", "|", CRC.HashMethods.MD5));
        Assert.Equal(sha, CRC.CalcCRC(fields, "key", "|", CRC.HashMethods.SHA256));
        Assert.True(CRC.CheckCRC(fields, "key", sha, "|", CRC.HashMethods.SHA256));
        // CheckCRC fails when the hash method or the key differs.
        Assert.False(CRC.CheckCRC(fields, "key", md5, "|", CRC.HashMethods.SHA256));
        Assert.False(CRC.CheckCRC(fields, "other", sha, "|", CRC.HashMethods.SHA256));
    }

    [Fact]
    public void DateAndNumberHelpers()
    {
        // Minutes are cut, not rounded, and past an hour they take two digits after the hours.
        Assert.Equal("45min", TimeSpan.FromMinutes(45.9).OurTimeSpanToString());
        Assert.Equal("2h 05min", TimeSpan.FromMinutes(125).OurTimeSpanToString());

        // Weeks start on Monday: 18 March 2024 gives 1 and Sunday the 17th gives 7.
        Assert.Equal(1, new DateTime(2024, 3, 18).OurDayOfWeek());
        Assert.Equal(7, new DateTime(2024, 3, 17).OurDayOfWeek());
        Assert.Equal("Śr", new DateTime(2024, 3, 20).OurDayOfWeek_ShortName());
        Assert.Equal("N", new DateTime(2024, 3, 17).OurDayOfWeek_ShortName());

        DateTime d1 = new(2024, 1, 5), d2 = new(2023, 6, 1), d3 = new(2025, 2, 2);
        Assert.Equal(d2, DateTimeHelper.Min(d1, d2, d3));
        Assert.Equal(d3, DateTimeHelper.Max(d1, d2, d3));
        // The nullable Min skips nulls and gives null only when all are null, while the nullable
        // Max gives null as soon as one value is null.
        Assert.Equal(d2, DateTimeHelper.Min((DateTime?)null, d1, null, d2));
        Assert.Null(DateTimeHelper.Min((DateTime?)null, null));
        Assert.Equal(d3, DateTimeHelper.Max((DateTime?)d1, d3, d2));
        Assert.Null(DateTimeHelper.Max((DateTime?)d1, null, d3));

        var start = DateTimeHelper.StartOfSchoolYear();
        var end = DateTimeHelper.EndOfSchoolYear();
        // The school year runs from 1 September to 30 June of the next year; the range lets today
        // fall up to a month before its start or two months after its end.
        Assert.Equal((9, 1, 6, 30), (start.Month, start.Day, end.Month, end.Day));
        Assert.Equal(start.Year + 1, end.Year);
        Assert.InRange(DateTime.Today, start.AddMonths(-1), end.AddMonths(2));

        Assert.Equal(d2, MathHelper.DateMin(d1, [null, d2, d3]));
        Assert.Equal(d3, MathHelper.DateMax(d1, [d2, null, d3]));

        // OurSum skips nulls and gives null when every value is null.
        Assert.Equal(3.5m, new decimal?[] { 1, null, 2.5m }.OurSum(x => x));
        Assert.Null(new decimal?[] { null, null }.OurSum(x => x));
    }

    [Fact]
    public void EmailBodyPlaceholdersAreReplaced()
    {
        var body = "Hi {NAME}, see [LINK:the report] or [link:here]. Bye {name}";
        // Placeholders match without regard to case; a Link placeholder takes the text up to ']'
        // as the text of a link that opens in a new window.
        var res = EmailBodyHelper.ProcessBody(body, [new(Link, "[link:", "http://x.test/r"), new(Text, "{name}", "Ann")]);
        Assert.Equal("Hi Ann, see <a href=\"http://x.test/r\" target=\"_blank\">the report</a> or <a href=\"http://x.test/r\" target=\"_blank\">here</a>. Bye Ann", res);

        // An unclosed link is left as it is, and an empty Text value removes its placeholder.
        Assert.Equal("open [link:never closed", EmailBodyHelper.ProcessBody("open [link:never closed", [new(Link, "[link:", "u")]));
        Assert.Equal("Hi ", EmailBodyHelper.ProcessBody("Hi {name}", [new(Text, "{name}", "")]));
    }

    [Fact]
    public void NetworkGivesTheHostAndAnAddress()
    {
        Assert.Equal(System.Net.Dns.GetHostName(), Network.GetMashineName());
        Assert.True(System.Net.IPAddress.TryParse(Network.GetLocalIPAddress(), out _));
    }

    [Fact]
    public void StringExtensionEdges()
    {
        // Mid starts at a zero-based index and clamps the length, and a start at or past the end
        // gives an empty string; Left and Right clamp too, and Left2 and Right2 also accept null.
        Assert.Equal("", "abc".Mid(3));
        Assert.Equal("bc", "abc".Mid(1));
        Assert.Equal("bc", "abc".Mid(1, 5));
        Assert.Equal("", "abc".Mid(5, 1));
        Assert.Equal("ab", "abc".Left(2));
        Assert.Equal("abc", "abc".Left(9));
        Assert.Equal("bc", "abc".Right(2));
        Assert.Equal("abc", "abc".Right(9));
        Assert.Null(((string)null).Left2(2));
        Assert.Null(((string)null).Right2(2));
        Assert.Equal("c", "abc".Right2(1));
        Assert.Equal("ab", "abc".Left2(2));

        var nl = Environment.NewLine;
        Assert.Equal("a" + nl, "a".OurCheckAndAddNewLineOnEnd());
        Assert.Equal("a" + nl, ("a" + nl).OurCheckAndAddNewLineOnEnd());
        // A trailing newline does not count as another line; OurGetMaxLines adds the marker on a
        // new line only when lines are cut.
        Assert.Equal(0, "".OurGetLineCount());
        Assert.Equal(2, $"a{nl}b".OurGetLineCount());
        Assert.Equal(2, $"a{nl}b{nl}".OurGetLineCount());
        Assert.Equal($"a{nl}b{nl}...", $"a{nl}b{nl}c".OurGetMaxLines(2, "..."));
        Assert.Equal($"a{nl}b", $"a{nl}b".OurGetMaxLines(2, "..."));

        Assert.Equal("a-b-c", "a/b:c".Replace(['/', ':'], '-'));
        // PrepareAsFileName replaces '/' and the null character with the given character.
        Assert.Equal("a_b_c", "a/b\0c".PrepareAsFileName('_'));
    }
}

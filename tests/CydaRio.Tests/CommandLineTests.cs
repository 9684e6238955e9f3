/*
 * Checks how CommandLine reads /Name and /Name:value switches from CmdLine: presence tests, quoted
 * strings, comma lists, integers and dates, with the given default for any absent switch.
 */
using Xunit;

namespace CydaRio.Tests;

public class CommandLineTests
{
    [Fact]
    public void ReadsSwitchesStringsListsIntegersAndDates()
    {
        // Assigning CmdLine replaces the text that is parsed; inside quotes a doubled quote stands
        // for one.
        CommandLine.CmdLine = "app.exe /Verbose /Out:\"C:\\My \"\"Docs\"\"\" /Name:plain /L:1,\"a, b\",2 /N:42 /Bad:4x /D:20240315 /T: /R:+2d /E:-1m+#d /W:+1w /X:2024-03-1 /Y:+2q /quiet";

        Assert.True(CommandLine.IsPresent("verbose"));
        Assert.True(CommandLine.IsPresent("OUT"));
        Assert.True(CommandLine.IsPresent("Quiet"));
        // IsPresent ignores case but needs the whole name, so Verb does not match Verbose.
        Assert.False(CommandLine.IsPresent("Verb"));

        string s = null;
        Assert.True(CommandLine.ReadString("Out", ref s));
        Assert.Equal("C:\\My \"Docs\"", s);
        Assert.Equal("plain", CommandLine.GetString("Name"));
        // GetString matches case, so name falls back to the default.
        Assert.Equal("dflt", CommandLine.GetString("name", "dflt"));

        string[] list = null;
        Assert.True(CommandLine.ReadStrings("L", ref list));
        // Quotes keep "a, b" as one list item.
        Assert.Equal(["1", "a, b", "2"], list);
        Assert.False(CommandLine.ReadStrings("None", ref list));

        Assert.Equal(42, CommandLine.GetInteger("N", 0));
        Assert.Equal(-1, CommandLine.GetInteger("Missing", -1));
        // A value that is not a whole number throws rather than giving the default.
        Assert.Throws<ApplicationException>(() => CommandLine.GetInteger("Bad", 0));

        var today = DateTime.Today;
        // Dates take yyyyMMdd, empty for today, or steps from today: +2d counts days, +1w weeks,
        // and -1m+#d goes a month back and then to that month's last day; a malformed date or the
        // unit q throws.
        Assert.Equal(new DateTime(2024, 3, 15), CommandLine.GetDate("D", default));
        Assert.Equal(today, CommandLine.GetDate("T", default));
        Assert.Equal(today.AddDays(2), CommandLine.GetDate("R", default));
        Assert.Equal(new DateTime(today.Year, today.Month, 1).AddDays(-1), CommandLine.GetDate("E", default));
        Assert.Equal(today.AddDays(7), CommandLine.GetDate("W", default));
        Assert.Equal(new DateTime(2000, 1, 1), CommandLine.GetDate("Missing", new DateTime(2000, 1, 1)));
        Assert.Throws<ApplicationException>(() => CommandLine.GetDate("X", default));
        Assert.Throws<ApplicationException>(() => CommandLine.GetDate("Y", default));
    }
}

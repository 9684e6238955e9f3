using System.Reflection;
using Xunit;

namespace MiveLix.Tests;

public class BindingNavigatorTests
{
    internal static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(o);

    [Fact]
    public void ShowsTheCountAndMovesNext()
    {
        var bs = new BindingSource { DataSource = new List<string> { "a", "b", "c" } };
        using var nav = new BindingNavigator { BindingSource = bs };

        Assert.Equal("of 3", Field<ToolStripLabel>(nav, "countItem").Text);
        Field<ToolStripButton>(nav, "moveNextItem").PerformClick();
        Assert.Equal(1, bs.Position);
        Assert.Equal("2", Field<ToolStripTextBox>(nav, "positionItem").Text);
    }
}

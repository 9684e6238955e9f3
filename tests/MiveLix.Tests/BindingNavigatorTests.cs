/*
 * Tests the BindingNavigator control by reading its private toolstrip items and calling its
 * private handlers through reflection. Each test gets a new navigator bound to a three-item
 * BindingSource. The position box shows one-based numbers while BindingSource.Position is
 * zero-based. Test parallelization is turned off for the whole assembly, so tests from every class
 * run one at a time.
 */
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiveLix.Tests;

/// <summary>Reads and calls the private parts of a control, as the designer and its events reach them.</summary>
internal static class Private
{
    /// <summary>
    /// GetField without FlattenHierarchy finds only fields declared on the runtime type itself. An
    /// unknown name makes the null-forgiving lookup throw NullReferenceException.
    /// </summary>
    public static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(o);

    public static object Call(object o, string name, params object[] args)
    {
        // Walks from the runtime type up through its base types, using DeclaredOnly at each level,
        // so protected handlers declared on a framework ancestor, such as OnKeyDown or OnDropDown,
        // are found. If no level declares the method, MissingMethodException is thrown.
        for (var t = o.GetType(); t != null; t = t.BaseType)
        {
            var m = t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (m != null) return m.Invoke(o, args);
        }
        throw new MissingMethodException(o.GetType().Name, name);
    }
}

public class BindingNavigatorTests
{
    private readonly BindingSource bs = new() { DataSource = new List<string> { "a", "b", "c" } };
    private readonly BindingNavigator nav = new();

    public BindingNavigatorTests() => nav.BindingSource = bs;

    private ToolStripButton Button(string name) => Private.Field<ToolStripButton>(nav, name);
    private ToolStripTextBox Position => Private.Field<ToolStripTextBox>(nav, "positionItem");
    /// <summary>
    /// Enabled flags in the order first, previous, next, last.
    /// </summary>
    private bool[] MovesEnabled => new[] { "moveFirstItem", "movePreviousItem", "moveNextItem", "moveLastItem" }.Select(n => Button(n).Enabled).ToArray();
    private void Type(string text, Keys key)
    {
        Position.Text = text;
        // Calls the KeyDown handler directly, as if the key had been pressed in the position box.
        Private.Call(nav, "positionItem_KeyDown", Position, new KeyEventArgs(key));
    }

    [Fact]
    public void ShowsTheCountAndMovesNext()
    {
        Assert.Equal("of 3", Private.Field<ToolStripLabel>(nav, "countItem").Text);
        Button("moveNextItem").PerformClick();
        Assert.Equal(1, bs.Position);
        Assert.Equal("2", Position.Text);
    }

    [Fact]
    public void MoveButtonsFollowTheEnds()
    {
        // At the first item only next and last are enabled.
        Assert.Equal([false, false, true, true], MovesEnabled);
        Button("moveLastItem").PerformClick();
        Assert.Equal(2, bs.Position);
        Assert.Equal([true, true, false, false], MovesEnabled);
        Button("movePreviousItem").PerformClick();
        Assert.Equal([true, true, true, true], MovesEnabled);
        Button("moveFirstItem").PerformClick();
        Assert.Equal(0, bs.Position);

        // Switching to an empty list disables all four moves and the position box, and the count
        // drops to zero.
        bs.DataSource = new List<string>();
        Assert.Equal([false, false, false, false], MovesEnabled);
        Assert.Equal("of 0", Private.Field<ToolStripLabel>(nav, "countItem").Text);
        Assert.False(Position.Enabled);
    }

    [Fact]
    public void TypedPositionsAreAcceptedOrRestored()
    {
        // Enter with "3" moves to index 2. Escape puts the text back to the current position
        // without moving. Enter with non-numeric text restores the text, and any other key does
        // nothing.
        Type("3", Keys.Enter);
        Assert.Equal(2, bs.Position);
        Type("1", Keys.Escape);
        Assert.Equal(2, bs.Position);
        Assert.Equal("3", Position.Text);
        Type("abc", Keys.Enter);
        Assert.Equal(2, bs.Position);
        Assert.Equal("3", Position.Text);
        Type("2", Keys.A);
        Assert.Equal(2, bs.Position);
    }

    [Fact]
    public void AddAndDeleteAreHiddenWhileHideAddAndDeleteIsSet()
    {
        Assert.False(Button("addNewItem").Available);
        Assert.False(Button("deleteItem").Available);
        // Add and delete are hidden by default; after the flag is cleared they show up once the
        // position changes.
        nav.HideAddAndDelete = false;
        bs.MoveNext();
        Assert.True(Button("addNewItem").Available);
        Assert.True(Button("deleteItem").Available);
        Button("deleteItem").PerformClick();
        Assert.Equal(2, bs.Count);
    }

    [Fact]
    public void AReplacedSourceNoLongerDrivesTheControl()
    {
        var other = new BindingSource { DataSource = new List<int> { 1, 2 } };
        // Once a new source is set, moves on the old one no longer touch the position box, while
        // moves on the new one update it.
        nav.BindingSource = other;
        Assert.Equal("of 2", Private.Field<ToolStripLabel>(nav, "countItem").Text);
        bs.MoveLast();
        Assert.Equal("1", Position.Text);
        other.MoveNext();
        Assert.Equal("2", Position.Text);
    }
}

/*
 * Tests three UI parts: DBConnInfoManager_Form, which edits a caller's list of DbConnInfo in a
 * grid; the Log message-box helpers with the UI turned off; and MainFormBase, which keeps one
 * maximized MDI child. The form is shown for real, and its private buttons and key handlers are
 * reached through the Private reflection helpers. Edits made in the grid land straight in the list
 * passed in, so the tests read results from that list.
 */
using CydaRio.UserLocalParams;
using Microsoft.Extensions.Logging;
using Xunit;

namespace MiveLix.Tests;

public class DBConnInfoManagerFormTests : IDisposable
{
    /// <summary>
    /// One entry with a server, one marked default and one hidden, so each kind of column is
    /// filled.
    /// </summary>
    private readonly List<DbConnInfo> list = [new() { Name = "a", Server = "s1" }, new() { Name = "b", IsDefault = true }, new() { Name = "c", IsHidden = true }];
    private readonly DBConnInfoManager_Form form;
    private readonly DataGridView grid;

    public DBConnInfoManagerFormTests()
    {
        form = new DBConnInfoManager_Form(list);
        form.Show();
        grid = Private.Field<DataGridView>(form, "ourDataGridView1");
    }

    public void Dispose() => form.Dispose();

    internal static void PressCtrlV(DataGridView grid, string clipboardText)
    {
        // Puts text on the system clipboard, then calls the grid's protected OnKeyDown with
        // Ctrl+V.
        Clipboard.SetText(clipboardText);
        Private.Call(grid, "OnKeyDown", new KeyEventArgs(Keys.Control | Keys.V));
    }

    private string Names => string.Concat(list.Select(i => i.Name));

    [Fact]
    public void TheGridShowsTheCallersList()
    {
        // The grid columns run Name, IsDefault, Server, Database, IsHidden.
        Assert.Equal("a", grid.Rows[0].Cells[0].Value);
        Assert.Equal(true, grid.Rows[1].Cells[1].Value);
        Assert.Equal("s1", grid.Rows[0].Cells[2].Value);
        Assert.Equal(true, grid.Rows[2].Cells[4].Value);
        Assert.Equal(3, grid.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
    }

    [Fact]
    public void MoveUpAndDownReorderTheListAndStopAtTheEnds()
    {
        grid.CurrentCell = grid.Rows[1].Cells[0];
        // Moving row 1 up swaps a and b; a second press at the top changes nothing, and the
        // current row stays on b.
        Private.Field<Button>(form, "MoveUp_button").PerformClick();
        Assert.Equal("bac", Names);
        Private.Field<Button>(form, "MoveUp_button").PerformClick();
        Assert.Equal("bac", Names);
        Assert.Equal("b", grid.CurrentRow.Cells[0].Value);

        grid.CurrentCell = grid.Rows[1].Cells[0];
        // Moving a down puts it last; a second press at the bottom changes nothing.
        Private.Field<Button>(form, "MoveDown_button").PerformClick();
        Assert.Equal("bca", Names);
        Private.Field<Button>(form, "MoveDown_button").PerformClick();
        Assert.Equal("bca", Names);
    }

    [Fact]
    public void PasteFillsRowsUnlessMultiLineIsBlocked()
    {
        grid.CurrentCell = grid.Rows[1].Cells[0];
        // Tab-separated values fill columns from the current cell onward, "True"/"False" go into
        // the checkbox columns, and values past the last column are dropped. The next line fills
        // the next row.
        PressCtrlV(grid, "x\tFalse\ty\tz\tTrue\tpast the last column\r\nw\tTrue\r\n");
        Assert.Equal(("x", false, "y", "z", true), (list[1].Name, list[1].IsDefault, list[1].Server, list[1].Database, list[1].IsHidden));
        Assert.Equal(("w", true), (list[2].Name, list[2].IsDefault));

        grid.CurrentCell = grid.Rows[2].Cells[0];
        // Lines beyond the last row are dropped and no row is added.
        PressCtrlV(grid, "last\nbeyond the rows");
        Assert.Equal("last", list[2].Name);
        Assert.Equal(3, list.Count);

        var blocked = new OurDataGridView { DataSource = new List<DbConnInfo> { new() { Name = "1" }, new() { Name = "2" } } };
        form.Controls.Add(blocked);
        blocked.CurrentCell = blocked.Rows[0].Cells["Name"];
        // This grid ignores a two-line paste, but accepts a single line ending in CRLF.
        PressCtrlV(blocked, "p\nq");
        Assert.Equal("1", blocked.Rows[0].Cells["Name"].Value);
        PressCtrlV(blocked, "p\r\n");
        Assert.Equal("p", blocked.Rows[0].Cells["Name"].Value);
    }

    [Fact]
    public void OkAndCancelSetTheDialogResult()
    {
        Private.Field<Button>(form, "OK_Button").PerformClick();
        Assert.Equal(DialogResult.OK, form.DialogResult);
        using var other = new DBConnInfoManager_Form(list);
        other.Show();
        Private.Field<Button>(other, "Cancel_Button").PerformClick();
        Assert.Equal(DialogResult.Cancel, other.DialogResult);
    }
}

public class LogTests : IDisposable
{
    private class TestLog : CydaRio.IOurLog
    {
        public readonly List<(LogLevel, string)> Lines = [];
        public void OurLog(LogLevel level, string text) => Lines.Add((level, text));
    }

    private readonly TestLog log = new();

    public LogTests()
    {
        // With NoUI no message box is shown and the given default answer comes back; Log is
        // static, so Dispose clears it.
        CydaRio.Application.NoUI = true;
        CydaRio.Application.Log = log;
    }

    public void Dispose() => CydaRio.Application.Log = null;

    [Fact]
    public void LogMsgBoxLogsWithTheCallersFileAndAnswersTheDefault()
    {
        // A non-string message is logged through its text at Information. Each entry ends with the
        // calling file's name in parentheses.
        Log.LogMsgBox(null, 42);
        Assert.Equal(DialogResult.No, Log.LogMsgBox(null, "Delete?", MessageBoxButtons.YesNo, DialogResult.No, LogLevel.Warning));
        Assert.Equal(DialogResult.Cancel, Log.LogMsgBox(null, "Go?", MessageBoxButtons.OKCancel, DialogResult.Cancel, MessageBoxDefaultButton.Button2, LogLevel.Critical));
        Log.LogMsgBox(null, "Saved", LogLevel.Debug);
        Assert.Equal([(LogLevel.Information, "42 (FormTests.cs)"), (LogLevel.Warning, "Delete? (FormTests.cs)"), (LogLevel.Critical, "Go? (FormTests.cs)"), (LogLevel.Debug, "Saved (FormTests.cs)")], log.Lines);
    }

    [Fact]
    public void ErrMsgBoxLogsTheWholeException()
    {
        var ex = new InvalidOperationException("outer", new ArgumentException("inner"));
        // Logs the full ex.ToString() at Error, so the inner exception is included.
        Log.ErrMsgBox(null, ex);
        var (level, text) = Assert.Single(log.Lines);
        Assert.Equal(LogLevel.Error, level);
        Assert.Equal(ex.ToString(), text);
        Assert.Contains("ArgumentException: inner", text);
    }
}

public class MainFormBaseTests : IDisposable
{
    private class Main : MainFormBase
    {
        public Main() => IsMdiContainer = true;
    }

    private class Child : FormBase
    {
        public bool MustClose;
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Setting FormMustClose during load tells the MDI parent not to keep the form.
            FormMustClose = MustClose;
        }
    }

    private readonly Main main = new();

    public MainFormBaseTests() => main.Show();

    public void Dispose() => main.Dispose();

    [Fact]
    public void OpensOneMaximizedChildAtATime()
    {
        var first = new Child();
        // Opening a child sets the parent, maximizes it and removes the control box buttons.
        Assert.True(main.OurOpenMDIForm(first));
        Assert.Same(main, first.MdiParent);
        Assert.Equal(FormWindowState.Maximized, first.WindowState);
        Assert.False(first.ControlBox || first.MinimizeBox || first.MaximizeBox);

        var second = new Child();
        Assert.True(main.OurOpenMDIForm(second));
        // Each new child closes and disposes the previous one, so there is only ever one child.
        Assert.True(first.IsDisposed);
        Assert.Equal([second], main.MdiChildren);

        var refusing = new Child { MustClose = true };
        // A child that asks to close during load is disposed and false is returned, which leaves
        // no children.
        Assert.False(main.OurOpenMDIForm(refusing));
        Assert.True(refusing.IsDisposed);
        Assert.Empty(main.MdiChildren);
    }

    [Fact]
    public void HandsOverFromOneChildToTheNext()
    {
        var first = new Child();
        main.OurOpenMDIForm(first);
        var next = new Child();
        // Opens the next form in the first form's MDI parent and closes the first; a form with no
        // MDI parent throws.
        Assert.True(MainFormBase.OurOpenMDIFormFromOtherMDIForm(first, next));
        Assert.Equal([next], main.MdiChildren);

        using var loose = new Form();
        Assert.Throws<ApplicationException>(() => MainFormBase.OurOpenMDIFormFromOtherMDIForm(loose, new Child()));
    }
}

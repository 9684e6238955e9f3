// A main window that edits a list of database connections with DBConnInfoManager_Form and then
// shows the list in an MDI child with a BindingNavigator.
using CydaRio.UserLocalParams;

namespace MiveLix.Example;

internal static class Program
{
    /// <summary>
    /// Windows Forms needs its UI thread to run in a single-threaded apartment.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        Application.EnableVisualStyles();
        Application.Run(new MainWindow());
    }
}

internal class MainWindow : MainFormBase
{
    /// <summary>
    /// The same list instance goes to the connection dialog and then to every ConnectionsView, so
    /// all of them see one set of entries.
    /// </summary>
    private readonly List<DbConnInfo> connections =
    [
        new() { Name = "Local", Server = "localhost", Database = "Shop", IsDefault = true },
        new() { Name = "Test", Server = "localhost", Database = "ShopTest" },
        new() { Name = "Archive", Server = "localhost", Database = "Shop2019", IsHidden = true },
    ];

    public MainWindow()
    {
        Text = "MiveLix example";
        Size = new Size(800, 500);
        IsMdiContainer = true;
        var menu = new MenuStrip();
        menu.Items.Add(new ToolStripMenuItem("Connections...", null, (_, _) => EditConnections()));
        MainMenuStrip = menu;
        Controls.Add(menu);
    }

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // BeginInvoke queues the dialog until the Shown handling has returned, so it opens over a
        // main window that is already visible.
        BeginInvoke(new Action(EditConnections));
    }

    private void EditConnections()
    {
        using var dialog = new DBConnInfoManager_Form(connections);
        // Only an OK result opens a view, and each OK opens another MDI child rather than reusing
        // an earlier one.
        if (dialog.ShowDialog(this) == DialogResult.OK)
            OurOpenMDIForm(new ConnectionsView(connections));
    }
}

internal class ConnectionsView : FormBase
{
    public ConnectionsView(List<DbConnInfo> connections)
    {
        Text = "Connections";
        // Grid and navigator share one BindingSource, so moving with the navigator moves the
        // grid's current row.
        var source = new BindingSource { DataSource = connections };
        Controls.Add(new DataGridView { Dock = DockStyle.Fill, DataSource = source, ReadOnly = true });
        Controls.Add(new BindingNavigator { Dock = DockStyle.Top, BindingSource = source });
    }
}

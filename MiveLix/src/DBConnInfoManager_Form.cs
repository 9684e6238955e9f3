/*
 * A dialog for editing a caller-supplied list of DbConnInfo entries in a grid that is bound to the
 * list through a BindingSource. The list is the caller's own list, not a copy, so the move buttons
 * reorder it in place. Because of that, reordering stays in effect even when the dialog is closed
 * with Cancel. Each move first commits any pending cell edit. It then changes the list and
 * refreshes the bindings so the grid shows the new order.
 */
using CydaRio;
using CydaRio.UserLocalParams;
using System.ComponentModel;

namespace MiveLix;

/// <summary>
/// derived from :
/// https://stackoverflow.com/questions/2547481/best-way-to-edit-a-database-within-a-program-without-using-non-native-applicatio
/// A data grid you can edit which is used to manage a list of dbConnInfos.
/// </summary>
public class DBConnInfoManager_Form : System.Windows.Forms.Form
{
	/// <summary>
	/// This is the list of dbConnInfos.
	/// </summary>
	private List<DbConnInfo> OurList;

	private IContainer components;
	internal Button Cancel_Button;
	internal Button OK_Button;
	internal Button MoveUp_button;
	internal Button MoveDown_button;
	private OurDataGridView ourDataGridView1;
	private BindingSource dbConnInfoBindingSource;
	private BindingNavigator bindingNavigator1;
	private DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
	private DataGridViewCheckBoxColumn isDefaultDataGridViewCheckBoxColumn;
	private DataGridViewTextBoxColumn serverDataGridViewTextBoxColumn;
	private DataGridViewTextBoxColumn databaseDataGridViewTextBoxColumn;
	private DataGridViewCheckBoxColumn isHiddenDataGridViewCheckBoxColumn;

	// Constructors ============================================================
	public DBConnInfoManager_Form()
	{
		// With this constructor the binding source keeps the DbConnInfo type as its data source,
		// so the grid starts empty and OurList is never bound.
		OurList = new List<DbConnInfo>();
		InitializeComponent();
	}

	/// <summary>
	/// Creates a new instance of the Form using the dbConnInfos passed.
	/// </summary>
	/// <param name="dbConnInfos"></param>
	public DBConnInfoManager_Form(List<DbConnInfo> dbConnInfos)
	{
		OurList = dbConnInfos;
		InitializeComponent();

		// This must come after InitializeComponent, which sets the data source to the DbConnInfo
		// type; replacing it binds the grid to the caller's list.
		dbConnInfoBindingSource.DataSource = OurList;
	}

	// Handlers ================================================================
	private void Cancel_Button_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		Close();
	}

	private void OK_Button_Click(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
		Close();
	}

	private void dbConnInfoBindingSource_AddingNew(object sender, AddingNewEventArgs e)
	{
		// Supplies the object for a row the user adds through the grid's new-row line, since the
		// navigator hides its add and delete buttons.
		e.NewObject = new DbConnInfo();
	}

	/// <summary>
	/// This will move the current dbConnInfo up in the list.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void MoveUp_button_Click(object sender, EventArgs e)
	{
		try
		{
			// Commits any cell still being edited before the row is moved.
			ValidateChildren();
			if (ourDataGridView1.CurrentRow != null && ourDataGridView1.CurrentRow.DataBoundItem != null)
			{
				DbConnInfo r = (DbConnInfo)ourDataGridView1.CurrentRow.DataBoundItem;
				int n = OurList.IndexOf(r);
				// A value of 0 (already first) or -1 (not in the list) leaves the list unchanged.
				if (n > 0)
				{
					OurList.RemoveAt(n);
					OurList.Insert(n - 1, r);
					// List<T> raises no change events, so the grid must be told to re-read it; for
					// example, moving index 2 up puts the item at 1 and selects row 1, column 0.
					dbConnInfoBindingSource.ResetBindings(false);
					ourDataGridView1.CurrentCell = ourDataGridView1.Rows[n - 1].Cells[0];
				}
			}
		}
		catch (Exception ex)
		{
			Log.ErrMsgBox(this, ex);
		}
	}

	/// <summary>
	/// This will move the current dbConnInfo down in the list.
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void MoveDown_button_Click(object sender, EventArgs e)
	{
		try
		{
			ValidateChildren();
			if (ourDataGridView1.CurrentRow != null && ourDataGridView1.CurrentRow.DataBoundItem != null)
			{
				DbConnInfo r = (DbConnInfo)ourDataGridView1.CurrentRow.DataBoundItem;
				int n = OurList.IndexOf(r);
				// With three items, n = 2 fails because Count - 1 is 2, so the last item stays
				// put.
				if (n >= 0 & n < OurList.Count - 1)
				{
					OurList.RemoveAt(n);
					OurList.Insert(n + 1, r);
					dbConnInfoBindingSource.ResetBindings(false);
					ourDataGridView1.CurrentCell = ourDataGridView1.Rows[n + 1].Cells[0];
				}
			}
		}
		catch (Exception ex)
		{
			Log.ErrMsgBox(this, ex);
		}
	}

	// Designer ================================================================
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// The OK button has no DialogResult set here, so its click handler sets it.
	/// </summary>
	private void InitializeComponent()
	{
		components = new Container();
		Cancel_Button = new Button();
		OK_Button = new Button();
		MoveUp_button = new Button();
		MoveDown_button = new Button();
		ourDataGridView1 = new OurDataGridView();
		nameDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
		isDefaultDataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
		serverDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
		databaseDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
		isHiddenDataGridViewCheckBoxColumn = new DataGridViewCheckBoxColumn();
		dbConnInfoBindingSource = new BindingSource(components);
		bindingNavigator1 = new BindingNavigator();
		((ISupportInitialize)ourDataGridView1).BeginInit();
		((ISupportInitialize)dbConnInfoBindingSource).BeginInit();
		SuspendLayout();
		// 
		// Cancel_Button
		// 
		Cancel_Button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		Cancel_Button.DialogResult = DialogResult.Cancel;
		Cancel_Button.Location = new Point(584, 272);
		Cancel_Button.Margin = new Padding(3, 2, 3, 2);
		Cancel_Button.Name = "Cancel_Button";
		Cancel_Button.Size = new Size(79, 27);
		Cancel_Button.TabIndex = 5;
		Cancel_Button.Text = "Cancel";
		Cancel_Button.Click += Cancel_Button_Click;
		// 
		// OK_Button
		// 
		OK_Button.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		OK_Button.Location = new Point(485, 272);
		OK_Button.Margin = new Padding(3, 2, 3, 2);
		OK_Button.Name = "OK_Button";
		OK_Button.Size = new Size(93, 27);
		OK_Button.TabIndex = 4;
		OK_Button.Text = "OK";
		OK_Button.Click += OK_Button_Click;
		// 
		// MoveUp_button
		// 
		MoveUp_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		MoveUp_button.Location = new Point(12, 272);
		MoveUp_button.Margin = new Padding(3, 2, 3, 2);
		MoveUp_button.Name = "MoveUp_button";
		MoveUp_button.Size = new Size(93, 27);
		MoveUp_button.TabIndex = 2;
		MoveUp_button.Text = "Move up";
		MoveUp_button.Click += MoveUp_button_Click;
		// 
		// MoveDown_button
		// 
		MoveDown_button.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		MoveDown_button.Location = new Point(111, 272);
		MoveDown_button.Margin = new Padding(3, 2, 3, 2);
		MoveDown_button.Name = "MoveDown_button";
		MoveDown_button.Size = new Size(93, 27);
		MoveDown_button.TabIndex = 3;
		MoveDown_button.Text = "Move down";
		MoveDown_button.Click += MoveDown_button_Click;
		// 
		// ourDataGridView1
		// 
		ourDataGridView1.AllowUserToOrderColumns = true;
		ourDataGridView1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		ourDataGridView1.AutoGenerateColumns = false;
		ourDataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		ourDataGridView1.Columns.AddRange(new DataGridViewColumn[] { nameDataGridViewTextBoxColumn, isDefaultDataGridViewCheckBoxColumn, serverDataGridViewTextBoxColumn, databaseDataGridViewTextBoxColumn, isHiddenDataGridViewCheckBoxColumn });
		ourDataGridView1.DataSource = dbConnInfoBindingSource;
		ourDataGridView1.Location = new Point(12, 12);
		ourDataGridView1.Name = "ourDataGridView1";
		ourDataGridView1.OurPaste_BlockMultiLine = false;
		ourDataGridView1.RowTemplate.Height = 25;
		ourDataGridView1.Size = new Size(651, 228);
		ourDataGridView1.TabIndex = 1;
		// 
		// nameDataGridViewTextBoxColumn
		// 
		nameDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
		nameDataGridViewTextBoxColumn.DataPropertyName = "Name";
		nameDataGridViewTextBoxColumn.HeaderText = "Name";
		nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
		nameDataGridViewTextBoxColumn.Width = 64;
		// 
		// isDefaultDataGridViewCheckBoxColumn
		// 
		isDefaultDataGridViewCheckBoxColumn.DataPropertyName = "IsDefault";
		isDefaultDataGridViewCheckBoxColumn.HeaderText = "IsDefault";
		isDefaultDataGridViewCheckBoxColumn.Name = "isDefaultDataGridViewCheckBoxColumn";
		isDefaultDataGridViewCheckBoxColumn.Width = 50;
		// 
		// serverDataGridViewTextBoxColumn
		// 
		serverDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
		serverDataGridViewTextBoxColumn.DataPropertyName = "Server";
		serverDataGridViewTextBoxColumn.HeaderText = "Server";
		serverDataGridViewTextBoxColumn.Name = "serverDataGridViewTextBoxColumn";
		serverDataGridViewTextBoxColumn.Width = 64;
		// 
		// databaseDataGridViewTextBoxColumn
		// 
		databaseDataGridViewTextBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
		databaseDataGridViewTextBoxColumn.DataPropertyName = "Database";
		databaseDataGridViewTextBoxColumn.HeaderText = "Database";
		databaseDataGridViewTextBoxColumn.Name = "databaseDataGridViewTextBoxColumn";
		databaseDataGridViewTextBoxColumn.Width = 80;
		// 
		// isHiddenDataGridViewCheckBoxColumn
		// 
		isHiddenDataGridViewCheckBoxColumn.DataPropertyName = "IsHidden";
		isHiddenDataGridViewCheckBoxColumn.HeaderText = "IsHidden";
		isHiddenDataGridViewCheckBoxColumn.Name = "isHiddenDataGridViewCheckBoxColumn";
		isHiddenDataGridViewCheckBoxColumn.Width = 50;
		// 
		// dbConnInfoBindingSource
		// 
		dbConnInfoBindingSource.DataSource = typeof(DbConnInfo);
		dbConnInfoBindingSource.AddingNew += dbConnInfoBindingSource_AddingNew;
		// 
		// bindingNavigator1
		// 
		bindingNavigator1.BindingSource = dbConnInfoBindingSource;
		bindingNavigator1.HideAddAndDelete = true;
		bindingNavigator1.Location = new Point(12, 242);
		bindingNavigator1.Name = "bindingNavigator1";
		bindingNavigator1.Size = new Size(323, 25);
		bindingNavigator1.TabIndex = 5;
		bindingNavigator1.TabStop = false;
		// 
		// DBConnInfoManager_Form
		// 
		AcceptButton = OK_Button;
		AutoScaleDimensions = new SizeF(96F, 96F);
		AutoScaleMode = AutoScaleMode.Dpi;
		CancelButton = Cancel_Button;
		ClientSize = new Size(675, 308);
		Controls.Add(bindingNavigator1);
		Controls.Add(ourDataGridView1);
		Controls.Add(MoveDown_button);
		Controls.Add(MoveUp_button);
		Controls.Add(OK_Button);
		Controls.Add(Cancel_Button);
		Margin = new Padding(3, 2, 3, 2);
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "DBConnInfoManager_Form";
		ShowInTaskbar = false;
		Text = "DBConnInfoManager_Form";
		((ISupportInitialize)ourDataGridView1).EndInit();
		((ISupportInitialize)dbConnInfoBindingSource).EndInit();
		ResumeLayout(false);
	}
} // DBConnInfoManager_Form

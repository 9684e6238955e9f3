using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace MiveLix;

/// <summary>
/// This class is a user control for navigating multiple records, 
/// Clone of Microsoft's BindingNavigator
/// </summary>
public class BindingNavigator : UserControl
{
	#region Constants

	/// <summary>
	/// {0} receives the list count, so 12 records give "of 12".
	/// </summary>
	private const string CountItemFormat = "of {0}";
	private BindingSource? bindingSource;

	#endregion Constants

	#region Properties

	/// <summary>
	/// Gets or sets the data source for binding.
	/// </summary>
	/// <value>The BindingSource</value>
	public BindingSource? BindingSource {
		get => bindingSource;
		// Going through WireUpBindingSource moves the event subscriptions to the new source and
		// refreshes the buttons.
		set => WireUpBindingSource(ref bindingSource, value);
	}

	/// <summary>
	/// Gets or sets whether the add and delete buttons are displayed.
	/// </summary>
	/// <value>AddAndDelete status</value>
	public bool HideAddAndDelete { get; set; } = true;

	#endregion Properties

	#region Methods

	public BindingNavigator() {
		InitializeComponent();
	}

	/// <summary>
	/// Refreshes the buttons to reflect the correct state.
	/// </summary>
	private void RefreshItemsCore() {
		int listCount, currentRecord;
		bool allowNew, allowDelete;
		if (bindingSource is null) {
			listCount = 0;
			currentRecord = 0;
			allowNew = allowDelete = false;
		} else {
			listCount = bindingSource.Count;
			// Position is zero-based and is -1 when the list is empty, so record 1 shows as "1"
			// and an empty list shows 0, which disables every move button and the position box.
			currentRecord = bindingSource.Position + 1;
			allowNew = bindingSource.AllowNew;
			allowDelete = bindingSource.AllowRemove;
		}

		// In the designer the enabled states are left as they are, so the buttons can still be
		// seen and edited.
		if (!DesignMode) {
			if (moveFirstItem is not null) moveFirstItem.Enabled = currentRecord > 1;
			if (movePreviousItem is not null) movePreviousItem.Enabled = currentRecord > 1;
			if (moveNextItem is not null) moveNextItem.Enabled = currentRecord < listCount;
			if (moveLastItem is not null) moveLastItem.Enabled = currentRecord < listCount;
			if (addNewItem is not null) addNewItem.Enabled = allowNew;
			// Delete needs at least one record as well as AllowRemove.
			if (deleteItem is not null) deleteItem.Enabled = allowDelete && listCount > 0;
			if (positionItem is not null) positionItem.Enabled = currentRecord > 0 && listCount > 0;
			if (countItem is not null) countItem.Enabled = listCount > 0;
		}

		// Visibility is applied on every refresh, including in design mode, so a change to
		// HideAddAndDelete shows only after the next refresh.
		if (addNewItem is not null) addNewItem.Visible = !HideAddAndDelete;
		if (deleteItem is not null) deleteItem.Visible = !HideAddAndDelete;

		if (positionItem is not null)
			positionItem.Text = currentRecord.ToString(CultureInfo.CurrentCulture);
		// In design mode the label shows a fixed 1000 instead of the real count.
		if (countItem is not null)
			countItem.Text = string.Format(CultureInfo.CurrentCulture, CountItemFormat, DesignMode ? 1000 : listCount);
	}

	/// <summary>
	/// Refreshes the items.
	/// </summary>
	protected virtual void OnRefreshItems() {
		RefreshItemsCore();
	}

	/// <summary>
	/// Updates the position to the new value
	/// </summary>
	private void AcceptNewPosition() {

		// Without a position box or a binding source there is nothing to read or move.
		if (positionItem is null || bindingSource is null) return;

		// Default to current position so position is always set
		int newPos = bindingSource.Position;

		try {
			// The typed number is one-based, so "3" selects Position 2. Text that fails to parse
			// or overflows Int32 leaves newPos at the current position, so the position does not
			// change.
			newPos = Convert.ToInt32(positionItem.Text, CultureInfo.CurrentCulture) - 1;
		}
		catch (FormatException) {
		}
		catch (OverflowException) {
		}
		if (newPos != bindingSource.Position) bindingSource.Position = newPos;
		// Always refresh, even when the position did not change, so rejected or unparsed text in
		// the box is replaced by the real record number.
		RefreshItemsInternal();
	}

	/// <summary>
	/// Cancels the new position.
	/// </summary>
	private void CancelNewPosition() {
		// Escape discards the typed text by rewriting the box from the binding source's current
		// position.
		RefreshItemsInternal();
	}

	/// <summary>
	/// Handles the Click event of the moveFirstItem control.
	/// </summary>
	private void moveFirstItem_Click(object sender, EventArgs e) {
		// Propagate changes to DataSource
		if (!Validate()) return;
		if (bindingSource is null) return;
		bindingSource.MoveFirst();
		RefreshItemsInternal();
	}

	/// <summary>
	/// Handles the Click event of the movePreviousItem control.
	/// </summary>
	private void movePreviousItem_Click(object sender, EventArgs e) {
		// Moving is abandoned when validation of the focused control fails, so the current record
		// stays in place.
		if (!Validate()) return;
		if (bindingSource is null) return;
		bindingSource.MovePrevious();
		RefreshItemsInternal();
	}

	/// <summary>
	/// Handles the Click event of the moveNextItem control.
	/// </summary>
	private void moveNextItem_Click(object sender, EventArgs e) {
		if (!Validate()) return;
		if (bindingSource is null) return;
		bindingSource.MoveNext();
		RefreshItemsInternal();
	}

	/// <summary>
	/// Handles the Click event of the moveLastItem control.
	/// </summary>
	private void moveLastItem_Click(object sender, EventArgs e) {
		if (!Validate()) return;
		if (bindingSource is null) return;
		bindingSource.MoveLast();
		RefreshItemsInternal();
	}

	/// <summary>
	/// Handles the Click event of the addNewItem control.
	/// </summary>
	private void addNewItem_Click(object sender, EventArgs e) {
		if (!Validate()) return;
		if (bindingSource is null) return;
		bindingSource.AddNew();
		RefreshItemsInternal();
	}

	/// <summary>
	/// Handles the Click event of the deleteItem control.
	/// </summary>
	private void deleteItem_Click(object sender, EventArgs e) {
		if (!Validate()) return;
		if (bindingSource is null) return;
		bindingSource.RemoveCurrent();
		RefreshItemsInternal();
	}

	/// <summary>
	/// Accepts or cancels a new position.
	/// </summary>
	private void positionItem_KeyDown(object sender, KeyEventArgs e) {
		// Other keys are left to the text box for normal editing.
		switch (e.KeyCode) {
			case Keys.Enter:
				AcceptNewPosition();
				break;
			case Keys.Escape:
				CancelNewPosition();
				break;
		}
	}

	/// <summary>
	/// Accepts a new position.
	/// </summary>
	private void positionItem_Leave(object sender, EventArgs e) {
		AcceptNewPosition();
	}

	/// <summary>
	/// Called when [binding source state changed].
	/// </summary>
	private void OnBindingSourceStateChanged(object? sender, EventArgs e) {
		RefreshItemsInternal();
	}

	/// <summary>
	/// Called when [binding source list changed].
	/// </summary>
	private void OnBindingSourceListChanged(object? sender, ListChangedEventArgs e) {
		RefreshItemsInternal();
	}

	/// <summary>
	/// Refreshes the items.
	/// </summary>
	private void RefreshItemsInternal() {
		OnRefreshItems();
	}

	/// <summary>
	/// Wires up binding source.
	/// </summary>
	private void WireUpBindingSource(ref BindingSource? oldBindingSource, BindingSource? newBindingSource) {
		// Reference comparison: assigning the same source again does nothing, so handlers are
		// never subscribed twice.
		if (oldBindingSource != newBindingSource) {
			// Dealing with events here is straightforward:
			// BindingNavigator can handle everything, so we wire up the events
			// we want to listen for in order to catch changes to the binding source.
			// In addition, we delegate certain methods of the navigator (like
			// MoveFirstItem) to the binding source.
			//
			// What requires more care is the update of the member bindingSource.
			// Remember that this class does not have direct knowledge of the
			// data source. Only BindingSource has this knowledge.
			// When the binding source changes (detach old one, attach new one):
			// detach or attach the navigator from the appropriate events.

			// Is there an old one?
			if (oldBindingSource is not null) {
				// Yes. Remove events from the old one.
				oldBindingSource.PositionChanged -= OnBindingSourceStateChanged;
				// Detach every handler from the old source before attaching to the new one, so a
				// replaced source no longer drives this control.
				oldBindingSource.CurrentChanged -= OnBindingSourceStateChanged;
				oldBindingSource.CurrentItemChanged -= OnBindingSourceStateChanged;
				oldBindingSource.DataSourceChanged -= OnBindingSourceStateChanged;
				oldBindingSource.DataMemberChanged -= OnBindingSourceStateChanged;
				oldBindingSource.ListChanged -= OnBindingSourceListChanged;
			}

			// Is there a new one?
			if (newBindingSource is not null) {
				// Yes. Hook up events.
				newBindingSource.PositionChanged += OnBindingSourceStateChanged;
				newBindingSource.CurrentChanged += OnBindingSourceStateChanged;
				newBindingSource.CurrentItemChanged += OnBindingSourceStateChanged;
				newBindingSource.DataSourceChanged += OnBindingSourceStateChanged;
				newBindingSource.DataMemberChanged += OnBindingSourceStateChanged;
				newBindingSource.ListChanged += OnBindingSourceListChanged;
			}

			// Store new binding source
			oldBindingSource = newBindingSource;

			// Refresh the items
			RefreshItemsInternal();
		}
	}

	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing) {
		if (disposing && components is not null) {
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	#endregion Methods

	#region Component Designer generated code
	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private IContainer? components = null;

	private System.Windows.Forms.ToolStrip toolStrip1;
	private System.Windows.Forms.ToolStripButton moveFirstItem;
	private System.Windows.Forms.ToolStripButton movePreviousItem;
	private System.Windows.Forms.ToolStripTextBox positionItem;
	private System.Windows.Forms.ToolStripLabel countItem;
	private System.Windows.Forms.ToolStripButton moveNextItem;
	private System.Windows.Forms.ToolStripButton moveLastItem;
	private System.Windows.Forms.ToolStripButton addNewItem;
	private System.Windows.Forms.ToolStripButton deleteItem;

	/// <summary>
	/// Initializes the component.
	/// </summary>
	private void InitializeComponent() {
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BindingNavigator));
		toolStrip1 = new System.Windows.Forms.ToolStrip();
		moveFirstItem = new System.Windows.Forms.ToolStripButton();
		movePreviousItem = new System.Windows.Forms.ToolStripButton();
		positionItem = new System.Windows.Forms.ToolStripTextBox();
		countItem = new System.Windows.Forms.ToolStripLabel();
		moveNextItem = new System.Windows.Forms.ToolStripButton();
		moveLastItem = new System.Windows.Forms.ToolStripButton();
		addNewItem = new System.Windows.Forms.ToolStripButton();
		deleteItem = new System.Windows.Forms.ToolStripButton();
		toolStrip1.SuspendLayout();
		SuspendLayout();
		// 
		// toolStrip1
		// 
		toolStrip1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
							| System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right));
		toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
		toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { moveFirstItem, movePreviousItem, positionItem, countItem, moveNextItem, moveLastItem, addNewItem, deleteItem });
		toolStrip1.Location = new System.Drawing.Point(0, 0);
		toolStrip1.Name = "toolStrip1";
		toolStrip1.Size = new System.Drawing.Size(294, 25);
		toolStrip1.TabIndex = 0;
		toolStrip1.Text = "toolStrip1";
		// 
		// moveFirstItem
		// 
		moveFirstItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
		moveFirstItem.Image = ((System.Drawing.Image)(resources.GetObject("moveFirstItem.Image")));
		moveFirstItem.ImageTransparentColor = System.Drawing.Color.Magenta;
		moveFirstItem.Name = "moveFirstItem";
		moveFirstItem.Size = new System.Drawing.Size(27, 22);
		moveFirstItem.Text = "<<";
		moveFirstItem.Click += moveFirstItem_Click;
		// 
		// movePreviousItem
		// 
		movePreviousItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
		movePreviousItem.Image = ((System.Drawing.Image)(resources.GetObject("movePreviousItem.Image")));
		movePreviousItem.ImageTransparentColor = System.Drawing.Color.Magenta;
		movePreviousItem.Name = "movePreviousItem";
		movePreviousItem.Size = new System.Drawing.Size(23, 22);
		movePreviousItem.Text = "<";
		movePreviousItem.Click += movePreviousItem_Click;
		// 
		// positionItem
		// 
		positionItem.Name = "positionItem";
		positionItem.Size = new System.Drawing.Size(50, 25);
		positionItem.TextBoxTextAlign = System.Windows.Forms.HorizontalAlignment.Center;
		positionItem.Leave += positionItem_Leave;
		positionItem.KeyDown += positionItem_KeyDown;
		// 
		// countItem
		// 
		countItem.AutoSize = false;
		countItem.Name = "countItem";
		countItem.Size = new System.Drawing.Size(53, 22);
		countItem.Text = "of {1000}";
		// 
		// moveNextItem
		// 
		moveNextItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
		moveNextItem.Image = ((System.Drawing.Image)(resources.GetObject("moveNextItem.Image")));
		moveNextItem.ImageTransparentColor = System.Drawing.Color.Magenta;
		moveNextItem.Name = "moveNextItem";
		moveNextItem.Size = new System.Drawing.Size(23, 22);
		moveNextItem.Text = ">";
		moveNextItem.Click += moveNextItem_Click;
		// 
		// moveLastItem
		// 
		moveLastItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
		moveLastItem.Image = ((System.Drawing.Image)(resources.GetObject("moveLastItem.Image")));
		moveLastItem.ImageTransparentColor = System.Drawing.Color.Magenta;
		moveLastItem.Name = "moveLastItem";
		moveLastItem.Size = new System.Drawing.Size(27, 22);
		moveLastItem.Text = ">>";
		moveLastItem.Click += moveLastItem_Click;
		// 
		// addNewItem
		// 
		addNewItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
		addNewItem.Image = ((System.Drawing.Image)(resources.GetObject("addNewItem.Image")));
		addNewItem.ImageTransparentColor = System.Drawing.Color.Magenta;
		addNewItem.Name = "addNewItem";
		addNewItem.Size = new System.Drawing.Size(23, 22);
		addNewItem.Text = "+";
		addNewItem.Click += addNewItem_Click;
		// 
		// deleteItem
		// 
		deleteItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
		deleteItem.Image = ((System.Drawing.Image)(resources.GetObject("deleteItem.Image")));
		deleteItem.ImageTransparentColor = System.Drawing.Color.Magenta;
		deleteItem.Name = "deleteItem";
		deleteItem.Size = new System.Drawing.Size(23, 22);
		deleteItem.Text = "X";
		deleteItem.Click += deleteItem_Click;
		// 
		// BindingNavigator
		// 
		AutoScaleDimensions = new System.Drawing.SizeF(7.0F, 15.0F);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		Controls.Add(toolStrip1);
		Name = "BindingNavigator";
		Size = new System.Drawing.Size(323, 25);
		toolStrip1.ResumeLayout(false);
		toolStrip1.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}
    #endregion Component Designer generated code
}

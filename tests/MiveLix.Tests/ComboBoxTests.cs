/*
 * Tests OurDataGridViewComboBoxEditingControl2, a multi-column combo box that serves as a grid
 * editing control, by calling its protected handlers through reflection. The tests cover drop-down
 * width measuring and its caching, column dividers drawn in owner-draw mode, the formatted value
 * in DropDownList mode, the value-changed flag set by typing, taking over an existing ComboBox,
 * and the draw mode set by ShowColumnHeader.
 */
using Xunit;
using Combo = MiveLix.OurDataGridViewComboBoxEditingControl2;

namespace MiveLix.Tests;

public class ComboBoxTests
{
    private class Item(string code, string name)
    {
        public string Code { get; } = code;
        public string Name { get; } = name;
    }

    [Fact]
    public void DropDownWidthFitsTheWidestValuesAndTheScrollBar()
    {
        using var form = new Form();
        var combo = new Combo { ShowColumns = true };
        form.Controls.Add(combo);
        combo.Columns.Add(new Combo.Column("Code"));
        combo.Columns.Add(new Combo.Column("Name"));
        combo.Items.AddRange(new object[] { new Item("A", "x"), new Item("B", "a much longer name than the rest"), new Item("C", "y"), new Item("D", "z") });

        // The first drop-down measures each column from its values, so Name becomes far wider than
        // Code, and the drop-down width is exactly their sum when four items are shown.
        Private.Call(combo, "OnDropDown", EventArgs.Empty);
        int code = combo.Columns[0].Width, name = combo.Columns[1].Width;
        Assert.True(name > code * 3);
        Assert.Equal(code + name, combo.DropDownWidth);

        // A fifth item alone does not change the measured widths; they are kept until
        // RefreshColumns is called.
        combo.Items.Add(new Item("E", "w"));
        Private.Call(combo, "OnDropDown", EventArgs.Empty);
        Assert.Equal(code + name, combo.DropDownWidth);
        combo.RefreshColumns();
        Private.Call(combo, "OnDropDown", EventArgs.Empty);
        // After the refresh the drop-down is 36 wider than the earlier column sum.
        Assert.Equal(code + name + 36, combo.DropDownWidth);
    }

    [Fact]
    public void ColumnDividersStayInsideTheirItem()
    {
        var combo = new Combo { ShowColumns = true };
        combo.Columns.Add(new Combo.Column("Code", 50));
        combo.Columns.Add(new Combo.Column("Name", 100));
        combo.Items.AddRange(new object[] { new Item("A", "x"), new Item("B", "y") });
        using var bmp = new Bitmap(200, 100);
        using var g = Graphics.FromImage(bmp);
        g.Clear(Color.White);
        var bounds = new Rectangle(0, 60, 200, combo.ItemHeight);
        // Draws item 1 in a band starting at y 60. The pixel at x 50, the right edge of the
        // 50-wide first column, is gray inside the band but stays white at y 30 above it.
        Private.Call(combo, "OnDrawItem", new DrawItemEventArgs(g, combo.Font, bounds, 1, DrawItemState.None));

        Assert.Equal(Color.LightGray.ToArgb(), bmp.GetPixel(50, 62).ToArgb());
        Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(50, 30).ToArgb());
    }

    [Fact]
    public void DropDownListValueIsTheExactOrFirstStartingItem()
    {
        var combo = new Combo { DropDownStyle = ComboBoxStyle.DropDownList };
        combo.Items.AddRange(new object[] { "Apples", "Apple", "Banana" });
        combo.SelectedIndex = 1;
        // With a selection, the value is the selected item's text, even though "Apples" also
        // starts with "Apple".
        Assert.Equal("Apple", combo.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting));
        combo.SelectedIndex = -1;
        // With no selection the value falls back to "Apples", the first item in the list.
        Assert.Equal("Apples", combo.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting));

        using var form = new Form();
        var bound = new Combo { DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
        form.Controls.Add(bound);
        bound.DataSource = new List<Item> { new("1", "Bob"), new("2", "Bo") };
        bound.SelectedIndex = 1;
        // With a bound list the DisplayMember text of the selected item is used, giving exactly
        // "Bo" and not "Bob".
        Assert.Equal("Bo", bound.GetEditingControlFormattedValue(DataGridViewDataErrorContexts.Formatting));
    }

    [Fact]
    public void TypedTextMarksTheValueChanged()
    {
        var combo = new Combo();
        // Typing alone sets EditingControlValueChanged.
        Private.Call(combo, "OnTextUpdate", EventArgs.Empty);
        Assert.True(combo.EditingControlValueChanged);
    }

    [Fact]
    public void TakesTheGivenComboBoxsPlace()
    {
        using var form = new Form();
        var cbo = new ComboBox { Location = new Point(10, 20), DropDownStyle = ComboBoxStyle.DropDownList };
        cbo.Items.AddRange(new object[] { "one", "two" });
        form.Controls.Add(cbo);

        // The new control replaces the given ComboBox on its form, taking its items, location and
        // drop-down style, and its own text-update handling still works.
        var combo = new Combo(ref cbo);
        Assert.Same(combo, Assert.Single(form.Controls.Cast<Control>()));
        Assert.Equal(["one", "two"], combo.Items.Cast<string>());
        Assert.Equal(new Point(10, 20), combo.Location);
        Assert.Equal(ComboBoxStyle.DropDownList, combo.DropDownStyle);
        Private.Call(combo, "OnTextUpdate", EventArgs.Empty);
        Assert.True(combo.EditingControlValueChanged);
    }

    [Fact]
    public void ShowColumnHeaderSwitchesTheDrawMode()
    {
        var combo = new Combo { ShowColumnHeader = true };
        // A column header needs variable-height owner drawing with IntegralHeight off; clearing
        // the flag goes back to fixed owner drawing with IntegralHeight on.
        Assert.Equal(DrawMode.OwnerDrawVariable, combo.DrawMode);
        Assert.False(combo.IntegralHeight);
        combo.ShowColumnHeader = false;
        Assert.Equal(DrawMode.OwnerDrawFixed, combo.DrawMode);
        Assert.True(combo.IntegralHeight);
    }
}

using System.ComponentModel;

namespace MiveLix
{
    /// <summary>
    /// A DataGridView that pastes the clipboard's text with Ctrl+V while no cell is being edited.
    /// </summary>
    public class OurDataGridView : DataGridView
    {
        /// <summary>
        /// While true, text of more than one line is not pasted.
        /// </summary>
        [DefaultValue(true)]
        public bool OurPaste_BlockMultiLine { get; set; } = true;

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == (Keys.Control | Keys.V) && !IsCurrentCellInEditMode && CurrentCell != null)
            {
                OurPaste(Clipboard.GetText());
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Tab-separated values go into the next columns and each line into the next row, from the
        /// current cell on; cells past the last data row or column are left out.
        /// </summary>
        private void OurPaste(string text)
        {
            if (string.IsNullOrEmpty(text)) return;
            var lines = text.Replace("\r\n", "\n").Split('\n').ToList();
            if (lines.Count > 1 && lines[lines.Count - 1].Length == 0) lines.RemoveAt(lines.Count - 1);
            if (OurPaste_BlockMultiLine && lines.Count > 1) return;

            int row = CurrentCell.RowIndex;
            foreach (var line in lines)
            {
                if (row >= Rows.Count || Rows[row].IsNewRow) break;
                int col = CurrentCell.ColumnIndex;
                foreach (var value in line.Split('\t'))
                {
                    if (col >= Columns.Count) break;
                    var cell = Rows[row].Cells[col++];
                    object formatted = value;
                    if (cell.FormattedValueType != typeof(string))
                        formatted = TypeDescriptor.GetConverter(cell.FormattedValueType).ConvertFromString(value);
                    cell.Value = cell.ParseFormattedValue(formatted, cell.InheritedStyle, null, null);
                }
                row++;
            }
        }
    }
}

// Stand-in for Excel's interop types (Microsoft.Office.Interop.Excel). Excel is a host program that
// can't run here, so plain in-memory classes implement the members that MiveLix's ExcelHelper and
// ExcelMassPasteHelper call: books opened from a path, their sheets, and recorded range settings
// and pastes.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        bool Visible { get; set; }
        bool UserControl { get; set; }
        Workbooks Workbooks { get; }
    }

    public interface Workbooks : IEnumerable
    {
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword);
    }

    public interface Workbook
    {
        string Name { get; }
        Sheets Sheets { get; }
    }

    public interface Sheets : IEnumerable
    {
        int Count { get; }
        object this[object Index] { get; }
        Worksheet Add(object After = null);
    }

    public interface Worksheet
    {
        string Name { get; set; }
        Range Cells { get; }
        void Paste(object Destination);
    }

    public interface Range
    {
        object ColumnWidth { get; set; }
        Range EntireRow { get; }
        Range EntireColumn { get; }
        Range this[object RowIndex, object ColumnIndex] { get; }
        object AutoFit();
    }

    public class ApplicationClass : Application
    {
        public bool Visible { get; set; }
        public bool UserControl { get; set; }
        public Workbooks Workbooks { get; } = new WorkbooksClass();
    }

    public class WorkbooksClass : Workbooks
    {
        private readonly List<Workbook> books = new List<Workbook>();

        /// <summary>A book opened from a path is named after the file and holds one sheet.</summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword)
        {
            var wb = new WorkbookClass(Path.GetFileName(Filename));
            wb.Sheets.Add();
            books.Add(wb);
            return wb;
        }

        public IEnumerator GetEnumerator() => books.GetEnumerator();
    }

    public class WorkbookClass : Workbook
    {
        public WorkbookClass(string name) { Name = name; }
        public string Name { get; }
        public Sheets Sheets { get; } = new SheetsClass();
    }

    public class SheetsClass : Sheets
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        public int Count => sheets.Count;

        /// <summary>Sheets are numbered from 1, as in Excel.</summary>
        public object this[object Index] => sheets[(int)Index - 1];

        /// <summary>Adds a new sheet after the given one, or at the end.</summary>
        public Worksheet Add(object After = null)
        {
            var ws = new WorksheetClass { Name = "Sheet" + (sheets.Count + 1) };
            sheets.Insert(After is Worksheet a ? sheets.IndexOf(a) + 1 : sheets.Count, ws);
            return ws;
        }

        public IEnumerator GetEnumerator() => sheets.GetEnumerator();
    }

    public class WorksheetClass : Worksheet
    {
        public string Name { get; set; }
        public Range Cells { get; } = new RangeClass(0, 0);

        /// <summary>Each paste: the destination cell and the HTML that was on the clipboard.</summary>
        public List<KeyValuePair<RangeClass, string>> Pastes { get; } = new List<KeyValuePair<RangeClass, string>>();

        /// <summary>How many of the next pastes Excel refuses, as it does while it is busy.</summary>
        public int RefuseNextPastes { get; set; }

        public void Paste(object Destination)
        {
            if (RefuseNextPastes > 0)
            {
                RefuseNextPastes--;
                throw new COMException("The paste was refused.");
            }
            Pastes.Add(new KeyValuePair<RangeClass, string>((RangeClass)Destination, Clipboard.GetData(DataFormats.Html) as string));
        }
    }

    /// <summary>Row and Column are 1-based; 0 stands for every row or column.</summary>
    public class RangeClass : Range
    {
        private RangeClass entireRow, entireColumn;

        public RangeClass(int row, int column) { Row = row; Column = column; }
        public int Row { get; }
        public int Column { get; }
        public object ColumnWidth { get; set; }
        public int AutoFitCount { get; private set; }
        public Range EntireRow => entireRow ??= new RangeClass(Row, 0);
        public Range EntireColumn => entireColumn ??= new RangeClass(0, Column);
        public Range this[object RowIndex, object ColumnIndex] => new RangeClass((int)RowIndex, (int)ColumnIndex);

        public object AutoFit()
        {
            AutoFitCount++;
            return true;
        }
    }
}

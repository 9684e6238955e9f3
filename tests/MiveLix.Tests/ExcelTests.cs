/*
 * Tests the ExcelHelper extensions for finding or opening workbooks, finding or adding sheets and
 * fitting cells, and ExcelMassPasteHelper, which builds HTML table rows from CSV lines and pastes
 * them into a worksheet in batches. The paste test reads back each paste the worksheet records,
 * with its target cell and clipboard text. It also checks the byte offsets in the HTML clipboard
 * header against the UTF-8 bytes of that text.
 */
using System.Text;
using System.Text.RegularExpressions;
using CydaRio;
using Microsoft.Office.Interop.Excel;
using Xunit;
using static CydaRio.CSVFile.Column.ColumnTypes;
using static MiveLix.ExcelHelper.Sheets_Find_Operation;

namespace MiveLix.Tests;

public class ExcelHelperTests
{
    private readonly ApplicationClass app = new();

    [Fact]
    public void FindsOrOpensBooksByFileName()
    {
        // Opens the book once; the second call returns the same object and no second book is
        // added.
        var wb = app.Workbook_FindOrOpen("/data/Book1.xlsx", false, true);
        Assert.Equal("Book1.xlsx", wb.Name);
        Assert.Same(wb, app.Workbook_FindOrOpen("/data/Book1.xlsx", false, true));
        // Workbook_Find matches by file name alone, whatever the directory, and gives null for a
        // book that isn't open.
        Assert.Same(wb, app.Workbook_Find("/elsewhere/Book1.xlsx"));
        Assert.Null(app.Workbook_Find("Book2.xlsx"));
        Assert.Single(app.Workbooks.Cast<Workbook>());
    }

    [Fact]
    public void FindsReportsOrAddsSheets()
    {
        var wb = app.Workbooks.Open("Book.xlsx", false, false, Type.Missing, null, null);
        var first = wb.Sheets_FindOrThrow("Sheet1");
        Assert.Same(first, wb.Sheets_Find("Sheet1"));
        Assert.Null(wb.Sheets_Find("Data"));
        // By default a missing sheet gives null; RaiseOnError throws instead, naming the sheet and
        // the book.
        Assert.Equal("Can't find sheet 'Data' on workbook: Book.xlsx", Assert.Throws<ApplicationException>(() => wb.Sheets_Find("Data", RaiseOnError)).Message);
        Assert.Throws<ApplicationException>(() => wb.Sheets_FindOrThrow("Data"));

        // AddNewSheet creates the missing sheet at the end, here as sheet 2.
        var added = wb.Sheets_Find("Data", AddNewSheet);
        Assert.Equal("Data", added.Name);
        Assert.Equal(2, wb.Sheets.Count);
        Assert.Same(added, wb.Sheets[2]);
        Assert.Same(added, wb.Sheets_FindOrThrow("Data"));

        var withChart = new ChartFirstBook(first);
        Assert.Same(first, withChart.Sheets_Find("Sheet1"));
        Assert.Null(withChart.Sheets_Find("Data"));
    }

    /// <summary>A book whose first sheet is a chart sheet, which is no Worksheet.</summary>
    private class ChartFirstBook(Worksheet ws) : Workbook, Sheets
    {
        public string Name => "Charts.xlsx";
        public Sheets Sheets => this;
        public int Count => 2;
        /// <summary>
        /// Index 1 holds a plain object, so Sheets_Find has to skip it and still return the real
        /// worksheet at index 2.
        /// </summary>
        public object this[object Index] => (int)Index == 1 ? new object() : ws;
        /// <summary>
        /// Add throws, so the null result for "Data" shows that the default mode never adds a
        /// sheet.
        /// </summary>
        public Worksheet Add(object After = null) => throw new NotSupportedException();
        public System.Collections.IEnumerator GetEnumerator() => new[] { new object(), ws }.GetEnumerator();
    }

    [Fact]
    public void FitAllCellsSetsWidthsAndAutoFits()
    {
        var ws = new WorksheetClass();
        // Sets every column width to 15, then auto-fits rows and columns; false leaves out only
        // the column auto-fit.
        ws.FitAllCells();
        var cells = (RangeClass)ws.Cells;
        Assert.Equal(15, cells.ColumnWidth);
        Assert.Equal(1, ((RangeClass)cells.EntireRow).AutoFitCount);
        Assert.Equal(1, ((RangeClass)cells.EntireColumn).AutoFitCount);

        var narrow = new WorksheetClass();
        narrow.FitAllCells(false);
        Assert.Equal(1, ((RangeClass)narrow.Cells.EntireRow).AutoFitCount);
        Assert.Equal(0, ((RangeClass)narrow.Cells.EntireColumn).AutoFitCount);
    }
}

public class ExcelMassPasteHelperTests
{
    /// <summary>
    /// One column of each type; the CSV files are read with no header line.
    /// </summary>
    private static readonly List<CSVFile.Column> Columns = [new("Str", type_String), new("Text", type_Text), new("Date", type_Date), new("Loose", type_DataUnknownFormat), new("Int", type_Integer), new("Dbl", type_Double)];

    private static CSVFile Csv(string text)
    {
        var cf = new CSVFile(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))), ';', CSVFile.DateAndNumberFormats.UseEnUsFormat, true, true);
        cf.InitNoHeaderLine(Columns.ToArray());
        return cf;
    }

    private static readonly string NL = Environment.NewLine;
    /// <summary>
    /// Each argument is the part after "&lt;td", so "&gt;x" is a plain cell and " class=xlT&gt;..."
    /// is a text-formatted cell.
    /// </summary>
    private static string Cells(params string[] cells) => "<tr>" + NL + string.Concat(cells.Select(c => "  <td" + c + "</td>" + NL)) + "</tr>" + NL;

    [Fact]
    public void BuildsTypedCellsAndKeepsBadValuesAsText()
    {
        var h = new ExcelMassPasteHelper();
        h.AddHeader(Columns);
        // Line one holds valid values: "a<b" is encoded, "007" stays text, both dates become short
        // dates, "1,234" becomes 1234 and -1.5 gets its own class. On line two, "n/a", "" and
        // "1-2" fail to parse and are kept as text cells.
        using var cf = Csv("a<b;007;2024-03-15;15.03.2024;1,234;-1.5\nx;y;n/a;;12a;1-2\n");
        cf.GetNextLine();
        h.AddLine(cf, true);
        cf.GetNextLine();
        // The named columns Text and Int are left out of this line, so it has only four cells.
        h.AddLine(cf, true, ["Text", "Int"]);

        // The expected date and decimal are formatted in the current culture, as the helper's
        // output is.
        var date = new DateTime(2024, 3, 15).ToShortDateString();
        Assert.Equal(Cells(">Str", ">Text", ">Date", ">Loose", ">Int", ">Dbl")
            + Cells(">a&lt;b", " class=xlT>007", " class=xlD>" + date, " class=xlD>" + date, " class=xl0>1234", " class=xl2>" + (-1.5))
            + Cells(">x", " class=xlT>n/a", " class=xlT>", " class=xlT>1-2"), h.ToString());
        Assert.Equal(2, h.Lines);
    }

    /// <summary>
    /// Reads the decimal number after a header field of the HTML clipboard format; these fields
    /// give byte offsets, not character offsets.
    /// </summary>
    private static int Offset(string clip, string name) => int.Parse(Regex.Match(clip, name + @":\s*(\d+)").Groups[1].Value);

    [Fact]
    public void PastesBatchesInOrderWithRightOffsets()
    {
        var h = new ExcelMassPasteHelper();
        h.AddHeader(Columns);
        // Non-ASCII text makes UTF-8 byte offsets differ from character offsets.
        for (int i = 1; i <= 1000; i++)
        {
            h.Add("źdźbło " + i);
            h.AddEOL();
        }
        // With one refused paste, two pastes are still recorded, in order.
        var ws = new WorksheetClass { RefuseNextPastes = 1 };
        h.PasteToWorksheet(ws, 2, 3);

        Assert.Equal(2, ws.Pastes.Count);
        Assert.Equal((2, 3), (ws.Pastes[0].Key.Row, ws.Pastes[0].Key.Column));
        // The first batch holds the header plus rows 1–999, so the second batch starts 1000 rows
        // lower, at row 1002.
        Assert.Equal((1002, 3), (ws.Pastes[1].Key.Row, ws.Pastes[1].Key.Column));

        var first = ws.Pastes[0].Value;
        var bytes = Encoding.UTF8.GetBytes(first);
        string Part(int from, int to) => Encoding.UTF8.GetString(bytes, from, to - from);
        // The offsets are cut from the UTF-8 bytes, which checks they were counted in bytes.
        var fragment = Part(Offset(first, "StartFragment"), Offset(first, "EndFragment"));
        Assert.StartsWith(Cells(">Str", ">Text", ">Date", ">Loose", ">Int", ">Dbl") + Cells(">źdźbło 1"), fragment);
        Assert.EndsWith(Cells(">źdźbło 999"), fragment);
        Assert.EndsWith("<!--StartFragment-->", Part(0, Offset(first, "StartFragment")));
        Assert.StartsWith("<!--EndFragment-->", Part(Offset(first, "EndFragment"), bytes.Length));
        // StartHTML points at the line break before <head>, and EndHTML equals the total byte
        // length.
        Assert.StartsWith("\r\n<head>", Part(Offset(first, "StartHTML"), bytes.Length));
        Assert.Equal(bytes.Length, Offset(first, "EndHTML"));
        Assert.Contains(Cells(">źdźbło 1000"), ws.Pastes[1].Value);
        Assert.DoesNotContain("źdźbło 999<", ws.Pastes[1].Value);
    }
}

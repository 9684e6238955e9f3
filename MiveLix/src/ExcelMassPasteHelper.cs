/*
 * Builds a table as HTML rows in memory and pastes it into an Excel worksheet through the
 * clipboard. Cells are appended with the typed Add methods, or from a CSVFile row through
 * AddHeader and AddLine. Each cell opens a row if none is open, and AddEOL closes it. Rows go into
 * a list of batches whose first entry is the one being written, and a new batch is put in front
 * once it reaches PASTE_MAX_LINES rows. PasteToWorksheet wraps each batch in the clipboard HTML
 * format and pastes them oldest first, moving the target row down by each batch's row count.
 */
using CydaRio;
using System.Text;
using System.Web;
using System.Windows.Forms;

namespace MiveLix;

public class ExcelMassPasteHelper
{
    #region Fields...
    private const int PASTE_MAX_LINES = 1000;
    private const int PASTE_DELAY_SEC = 5;
    private const int PASTE_MAX_RETRY = 10;
    /// <summary>
    /// Lines counts rows closed so far, minus the header row taken back out by AddHeader. Columns
    /// counts cells in the open row and is reset by AddEOL.
    /// </summary>
    public int Lines;
    public int Columns;
    /// <summary>
    /// Batches are kept newest first: list[0] receives every new row, and older, full batches
    /// follow it.
    /// </summary>
    private List<Batch> list;
    /// <summary>
    /// True from the &lt;tr&gt; written by a row's first cell until the &lt;/tr&gt; written by
    /// AddEOL.
    /// </summary>
    private bool LineStarted;
    #endregion

    #region Constructors and Destructors...
    public ExcelMassPasteHelper()
    {
        // Starts with one empty batch so that list[0] exists before the first cell is added.
        list = new List<Batch>
        {
            new Batch()
        };
    } // ExcelMassPasteHelper() 
    #endregion

    #region Add...
    public void AddHeader(List<CSVFile.Column> col)
    {
        foreach (CSVFile.Column c in col)
        {
            // Columns with neither a file nor a DB name are skipped. Otherwise the file name is
            // used unless it is empty, in which case the DB name is used.
            if (c.File_ColumnName != null || c.DB_ColumnName != null)
            {
                if (!string.IsNullOrEmpty(c.File_ColumnName))
                {
                    Add(c.File_ColumnName);
                }
                else
                {
                    Add(c.DB_ColumnName);
                }
            }
        }
        AddEOL();
        // The header row is taken out of the public Lines count, but it still counts in its batch,
        // so PasteToWorksheet moves down past it.
        Lines--;
    } // AddHeader() 

    public void AddLine(CSVFile cf, bool Add_EOL, string[]? ExcludeCol = null)
    {
        int i = 0;
        // i is the column's position in cf and is incremented for excluded columns too, so each
        // value is read from its own column.
        foreach (CSVFile.Column col in cf.Columns)
        {
            bool add = true;
            if (ExcludeCol != null)
            {
                foreach (string s in ExcludeCol)
                {
                    // Exclusion matches on File_ColumnName only.
                    if (col.File_ColumnName == s)
                    {
                        add = false;
                        break;
                    }
                }
            }

            if (add)
            {
                switch (col.ColumnType)
                {
                    case CSVFile.Column.ColumnTypes.type_String:
                        Add(cf.Value_AsString(i)!);
                        break;
                    case CSVFile.Column.ColumnTypes.type_Text:
                        AddText(cf.Value_AsString(i)!);
                        break;
                    case CSVFile.Column.ColumnTypes.type_Date:
                        // Only values starting with a digit are parsed as dates. Null, empty and
                        // other values are written as text.
                        if (!string.IsNullOrEmpty(cf[i]) && char.IsDigit(cf[i]![0]))
                        {
                            AddDate(cf.Value_AsDate(i));
                        }
                        else
                        {
                            AddText(cf.Value_AsString(i)!);
                        }
                        break;
                    case CSVFile.Column.ColumnTypes.type_DataUnknownFormat:
                        // Same digit test as type_Date, but the value is parsed with
                        // Value_AsDateUnknownFormat.
                        if (!string.IsNullOrEmpty(cf[i]) && char.IsDigit(cf[i]![0]))
                        {
                            AddDate(cf.Value_AsDateUnknownFormat(i));
                        }
                        else
                        {
                            AddText(cf.Value_AsString(i)!);
                        }
                        break;
                    case CSVFile.Column.ColumnTypes.type_Integer:
                        // Values that IsNumber rejects are written as text cells so Excel doesn't
                        // reinterpret them; null and empty values pass IsNumber.
                        if (IsNumber(cf[i]))
                        {
                            AddLong(cf.Value_AsLong(i));
                        }
                        else
                        {
                            AddText(cf.Value_AsString(i)!);
                        }
                        break;
                    case CSVFile.Column.ColumnTypes.type_Double:
                        if (IsNumber(cf[i]))
                        {
                            AddDouble(cf.Value_AsDouble(i));
                        }
                        else
                        {
                            AddText(cf.Value_AsString(i)!);
                        }
                        break;
                    default:
                        throw new ApplicationException("Unknown column type: " + col.ColumnType.ToString());
                }
            }
            i++;
        }
        if (Add_EOL)
        {
            AddEOL();
        }
    } // AddLine() 

    /// <summary>
    /// Loose test for number-like text. It allows digits, '.', ',', 'E', 'e', space, non-breaking
    /// space and at most one '-' placed first or last. For example "-1 234,5" and "12-" pass, while
    /// "1-2" and "--1" fail. Null and empty return true.
    /// </summary>
    private bool IsNumber(string? s)
    {
        if (string.IsNullOrEmpty(s)) return true;
        int c = 0;
        int p = 0;
        foreach (char ch in s!)
        {
            if (ch == '-')
            {
                if (c != 0) return false;
                // p is the index of the current character, so a '-' is accepted only at index 0 or
                // at the last index.
                if (p != 0 && p != s!.Length - 1) return false;
                c++;
            }
            if (!char.IsDigit(ch) && ch != '.' && ch != ',' && ch != 'E' && ch != 'e' && ch != ' ' && ch != (char)160 && ch != '-') /* 160 = non breakable space */
            {
                return false;
            }
            p++;
        }
        return true;
    }
    #endregion

    #region Functions...
    /// <summary>
    /// Returns only the rows of the batch being written, not those of earlier batches.
    /// </summary>
    public override string ToString() => list[0].sb.ToString();

    /// <summary>
    /// Pastes all rows into the worksheet from the given cell, batch by batch through the
    /// clipboard, oldest first. A paste that Excel refuses is tried again after PASTE_DELAY_SEC
    /// seconds, up to PASTE_MAX_RETRY tries.
    /// </summary>
    public void PasteToWorksheet(Microsoft.Office.Interop.Excel.Worksheet ws, int Row, int Column)
    {
        // Closes a row left open so that its cells are pasted too.
        AddEOL();
        // Walks from the end of the list, where the oldest batch is, so rows land in the order
        // they were added.
        for (int b = list.Count - 1; b >= 0; b--)
        {
            // A batch with no rows, such as the empty one put in front after a batch fills, is
            // skipped.
            if (list[b].Lines == 0) continue;
            CopyToClipboard(list[b].sb.ToString());
            for (int retry = 1; ; retry++)
            {
                try
                {
                    ws.Paste(ws.Cells[Row, Column]);
                    break;
                }
                catch (System.Runtime.InteropServices.COMException) when (retry < PASTE_MAX_RETRY)
                {
                    // A failed paste waits PASTE_DELAY_SEC seconds and tries again. The filter
                    // lets the exception through on attempt PASTE_MAX_RETRY, so there are at most
                    // 10 attempts and 9 waits of 5 seconds.
                    Thread.Sleep(PASTE_DELAY_SEC * 1000);
                }
            }
            // Each batch lands below the previous one; with two full batches starting at row 1,
            // the second one starts at row 1001.
            Row += list[b].Lines;
        }
    }

    private void CopyToClipboard(string html)
    {
        //http://www.codeproject.com/Articles/54206/NET-C-How-To-Copy-rich-text-and-HTML-to-the-Clipboard
        DataObject data = new();
        data.SetData(DataFormats.Html, GetHtmlData(html));
        Clipboard.SetDataObject(data);
    }

    private static string GetHtmlData(string html)
    {
        //-------------------------------------------------------------
        // Required System Clipboard Format Settings: 
        // http://msdn.microsoft.com/en-us/library/aa767917.aspx
        //-------------------------------------------------------------
        // Create the Clipboard Header
        StringBuilder sb = new();
        // Each <<<<<<<n placeholder is eight characters long and is later replaced by a number
        // right-aligned to width 8, so backfilling shifts no offset.
        sb.Append("Format:HTML  Format  \r\n" + "Version:1.0  \r\n" + "StartHTML:<<<<<<<1\r\n" + "EndHTML:<<<<<<<2\r\n" + "StartFragment:<<<<<<<3\r\n" + "EndFragment:<<<<<<<4");
        int iHeaderEnd = sb.Length;

        // Append the HTML (note: Encoding.UTF8) between the comments.
        sb.Append("\r\n<head>\r\n<meta http-equiv=Content-Type content=\"text/html; charset=utf-8\">\r\n<style>\r\n<!--\r\n.xlT\r\n                {mso-number-format:\"\\@\";}\r\n" + ".xl0\r\n                {mso-number-format:\"0\";}\r\n" + ".xl2\r\n                {mso-number-format:\"0.00\";}\r\n" + ".xlD\r\n                {mso-number-format:\"Short Date\";}\r\n-->\r\n</style>\r\n</head>\r\n\r\n<body>\r\n\r\n<table>\r\n<!--StartFragment-->");
        int iStartFragment = sb.Length;
        sb.Append(html);
        int iEndFragment = sb.Length;
        // Offsets in this format count bytes. The text before the fragment is ASCII, so its
        // character count equals its UTF-8 byte count. The fragment may hold multi-byte
        // characters, so its end comes from its UTF-8 length: a fragment of one character taking
        // two bytes ends at StartFragment + 2.
        int iEndFragmentOff = iStartFragment + Encoding.UTF8.GetBytes(html).Length;
        sb.Append("<!--EndFragment-->\r\n</table>\r\n</body>\r\n</html>\r\n");
        // EndHTML is the total length with the fragment's character count swapped for its byte
        // count.
        int iHtmlEnd = sb.Length - iEndFragment + iEndFragmentOff;

        // Backfill the variables above to complete the clipboard string information.
        sb.Replace("<<<<<<<1", string.Format("{0,8}", iHeaderEnd));
        sb.Replace("<<<<<<<2", string.Format("{0,8}", iHtmlEnd));
        sb.Replace("<<<<<<<3", string.Format("{0,8}", iStartFragment));
        sb.Replace("<<<<<<<4", string.Format("{0,8}", iEndFragmentOff));

        // All Done!
        return sb.ToString();
    }
    #endregion

    #region Add Values...
    /// <summary>
    /// Add End Of Line
    /// </summary>
    public void AddEOL()
    {
        // Closing a row can put a new batch in front, so the next row may start in a fresh
        // list[0].
        CheckLineEnded();
        this.Columns = 0;
    }

    public void Add(string s)
    {
        CheckLineStarted();
        list[0].sb.Append("  <td>");
        // HTML-encoding keeps cell text such as '<' or '&' from being read as markup.
        list[0].sb.Append(HttpUtility.HtmlEncode(s));
        list[0].sb.Append("</td>");
        list[0].sb.AppendLine();
        this.Columns++;
    }

    /// <summary>
    /// Add column, and specify the type as text, so Excel doesn't interpret
    /// the values as other datatypes. Especially interesting for values that
    /// might look like datatypes (i.e. A-1)
    /// </summary>
    public void AddText(string s)
    {
        CheckLineStarted();
        // xlT is defined in the style block written by GetHtmlData with the text number format
        // "@".
        list[0].sb.Append("  <td class=xlT>");
        list[0].sb.Append(HttpUtility.HtmlEncode(s));
        list[0].sb.Append("</td>");
        list[0].sb.AppendLine();
        this.Columns++;
    }

    /// <summary>
    /// Add column, and specify the type as Date, so Excel use a proper datatype
    /// on the cell. Better then leaving it to Excel, since it might use the
    /// United States style of dates.
    /// </summary>
    public void AddDate(DateTime? d)
    {
        CheckLineStarted();
        list[0].sb.Append("  <td class=xlD>");
        // A null date gives an empty cell that still carries the date format.
        if (d != null)
        {
            // ToShortDateString uses the current culture's short date pattern.
            list[0].sb.Append(d.Value.ToShortDateString());
        }
        list[0].sb.Append("</td>");
        list[0].sb.AppendLine();
        this.Columns++;
    }

    public void AddInteger(int? d)
    {
        CheckLineStarted();
        // xl0 is the whole-number format "0".
        list[0].sb.Append("  <td class=xl0>");
        if (d != null)
        {
            list[0].sb.Append(d.Value);
        }
        list[0].sb.Append("</td>");
        list[0].sb.AppendLine();
        this.Columns++;
    }

    public void AddLong(long? d)
    {
        CheckLineStarted();
        list[0].sb.Append("  <td class=xl0>");
        if (d != null)
        {
            list[0].sb.Append(d.Value);
        }
        list[0].sb.Append("</td>");
        list[0].sb.AppendLine();
        this.Columns++;
    }

    public void AddDecimal(decimal? d)
    {
        CheckLineStarted();
        // xl2 shows two decimals; the value itself is appended using the current culture's number
        // formatting.
        list[0].sb.Append("  <td class=xl2>");
        if (d != null)
        {
            list[0].sb.Append(d.Value);
        }
        list[0].sb.Append("</td>");
        list[0].sb.AppendLine();
        this.Columns++;
    }

    public void AddDouble(double? d)
    {
        CheckLineStarted();
        list[0].sb.Append("  <td class=xl2>");
        if (d != null)
        {
            list[0].sb.Append(d.Value);
        }
        list[0].sb.Append("</td>");
        list[0].sb.AppendLine();
        this.Columns++;
    }
    #endregion

    private void CheckLineStarted()
    {
        if (!LineStarted)
        {
            LineStarted = true;
            list[0].sb.Append("<tr>");
            list[0].sb.AppendLine();
        }
    } // CheckLineStarted() 

    private void CheckLineEnded()
    {
        if (LineStarted)
        {
            list[0].sb.Append("</tr>");
            list[0].sb.AppendLine();
            LineStarted = false;
            this.Lines++;
            list[0].Lines++;

            // Once list[0] holds PASTE_MAX_LINES rows, a new batch goes in front so that list[0]
            // is again the one being written.
            if (list[0].Lines >= PASTE_MAX_LINES)
            {
                list.Insert(0, new Batch());
            }
        }
    } // CheckLineEnded() 

    /// <summary>
    /// Rows for one clipboard paste, with their own row count used to place the next batch.
    /// </summary>
    private class Batch
    {
        #region Fields...
        public int Lines;
        public StringBuilder sb = new();
        #endregion
    }
} // ExcelMassPasteHelper 

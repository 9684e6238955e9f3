/*
 * Extension helpers for automating Excel through COM interop. They obtain an Excel application by
 * attaching to a running instance or starting a new one, find an open workbook by file name or
 * open it, find a worksheet by name with a choice of what to do when it is missing, and size a
 * sheet's rows and columns to their content. Workbook_FindOrOpen builds on Workbook_Find,
 * Sheets_FindOrThrow builds on Sheets_Find, and no state is kept between calls.
 */
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;

namespace MiveLix;

public static class ExcelHelper
{
    /// <summary>
    /// Chooses what Sheets_Find does when no worksheet matches: throw, append a new sheet with that
    /// name after the last sheet, or return null.
    /// </summary>
    public enum Sheets_Find_Operation
    {
        RaiseOnError,
        AddNewSheet,
        ReturnNothing
    }


    //----------------------------------------------------------------------------------
    // Sheet Extensions
    //----------------------------------------------------------------------------------
    public static void FitAllCells(this Worksheet ws, bool WithColumnWidth = true, int DefaultColWidth = 200)
    {
        Microsoft.Office.Interop.Excel.Range c = ws.Cells;

        // Rows are auto-fitted while every column is DefaultColWidth wide, so wrapped text is
        // measured against wide columns and row heights stay low. Columns are then set to 15 and,
        // when requested, auto-fitted to their content.
        c.ColumnWidth = DefaultColWidth;
        c.EntireRow.AutoFit();
        c.ColumnWidth = 15;
        if (WithColumnWidth)
        {
            c.EntireColumn.AutoFit();
        }
    }


    //----------------------------------------------------------------------------------
    public static Microsoft.Office.Interop.Excel.Application GetExcelApplication(bool AlwaysNew, bool VisibleToUser = true)
    {
        Microsoft.Office.Interop.Excel.Application? app = null;

        // Attaching is best effort. Any failure other than the three fatal exceptions rethrown
        // below is swallowed and leaves app null, which falls through to starting a new instance.
        if (!AlwaysNew)
        {
            // https://stackoverflow.com/questions/372888/how-do-i-get-a-reference-to-an-existing-excel-instance
            try
            {
                // https://stackoverflow.com/questions/67394765/com-object-with-clsid-00024500-0000-0000-c000-000000000046-has-been-separated-fr
                app = COMHelper.GetActiveObject(@"Excel.Application") as Microsoft.Office.Interop.Excel.Application;
            }
            catch (StackOverflowException) { throw; }
            catch (OutOfMemoryException) { throw; }
            catch (ThreadAbortException) { throw; }
            catch (Exception) { }
        }

        if (app == null)
        {
            //Instantiate a Excel Application object?
            Type? oExcelType = Type.GetTypeFromCLSID(new Guid(@"00024500-0000-0000-C000-000000000046") /* Excel.Application CLSID */);
            // Reached when AlwaysNew is true or no running instance could be obtained.
            app = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(oExcelType!)!;
        }

        // Make Visible and Interactive.
        if (VisibleToUser)
        {
            app.Visible = true;
            // UserControl marks the instance as controlled by the user rather than only by this
            // code.
            app.UserControl = true;
        }

        return app;
    }


    public static Workbook? Workbook_Find(this Microsoft.Office.Interop.Excel.Application app, string FileName)
    {
        //Look over all the book to find one named the same.
        FileName = Path.GetFileName(FileName);
        // Only the file name part is compared, with case-sensitive equality, so a workbook of the
        // same name opened from another folder also matches.
        foreach (Workbook? wb in app.Workbooks)
        {
            if (wb!.Name == FileName)
            {
                return wb;
            }
        }
        return null;
    }


    public static Workbook? Workbook_FindOrOpen(this Microsoft.Office.Interop.Excel.Application app, string FileName, bool UpdateLinks, bool ReadOnly, string? Password = null, string? WritePassword = null)
    {
        //Try to find the book first!
        Workbook? wb = Workbook_Find(app, FileName);
        // The file is opened only when no open workbook has the same file name; Type.Missing
        // leaves the Format argument at its default.
        wb ??= app.Workbooks.Open(FileName, UpdateLinks, ReadOnly, Type.Missing, Password, WritePassword);
        return wb;
    }


    //------------------------------------------------------------------------------------------------------
    public static Worksheet Sheets_FindOrThrow(this Workbook wb, string name)
    {
        // With RaiseOnError, Sheets_Find throws when nothing matches instead of returning null.
        Worksheet? ret = wb.Sheets_Find(name, Sheets_Find_Operation.RaiseOnError);
        ArgumentNullException.ThrowIfNull(ret);
        return ret;
    }


    public static Worksheet? Sheets_Find(this Workbook wb, string name, Sheets_Find_Operation operation = Sheets_Find_Operation.ReturnNothing)
    {
        //Look over all the sheets to find one with the given name.
        // Chart sheets are not worksheets and are passed over.
        foreach (Worksheet ws in wb.Sheets.OfType<Worksheet>())
        {
            try
            {
                // Reading Name can raise a COMException on some sheets; it is swallowed so the
                // search goes on with the next sheet.
                if (ws.Name == name)
                {
                    return ws;
                }
            }
            catch (COMException)
            {
                // Ignore sheets we can't read, it means we don't want them.
                // CUST2010-53
            }
        }

        if (operation == Sheets_Find_Operation.RaiseOnError)
        {
            throw new ApplicationException("Can't find sheet '" + name + "' on workbook: " + wb.Name);
        }
        else if (operation == Sheets_Find_Operation.ReturnNothing)
        {
            return null;
        }
        else
        {
            // AddNewSheet case: the new sheet is added after the current last sheet and then given
            // the requested name.
            Worksheet? ws = wb.Sheets.Add(After: wb.Sheets[wb.Sheets.Count]);
            ws.Name = name;
            return ws;
        }
    }
}

// Imports a CSV of payments into a database table with CSVFile and SQLFastInsert.
// Usage: CydaRio.Example /Csv:<file> /Db:<file>
using CydaRio;
using Microsoft.EntityFrameworkCore;
using SqlServer;
using static CydaRio.CSVFile.Column.ColumnTypes;

// A missing or empty /Csv or /Db switch prints the usage line and ends the program with exit code
// 1.
var csvPath = CommandLine.GetString("Csv");
var dbPath = CommandLine.GetString("Db");
if (string.IsNullOrEmpty(csvPath) || string.IsNullOrEmpty(dbPath))
{
    Console.WriteLine("Usage: CydaRio.Example /Csv:<file> /Db:<file>");
    return 1;
}

using var db = new SqlServerContext("Data Source=" + dbPath);
db.Database.ExecuteSqlRaw("create table if not exists Payments(Name text, PayDate text, Amount real)");

// The last true hands the StreamReader to cf, so disposing cf at the end also closes the CSV file.
using var cf = new CSVFile(new StreamReader(csvPath), ';', CSVFile.DateAndNumberFormats.UseVelvatorConvertes, true, true);
// The second name of each column matches a column of the Payments table, so the file's Date column
// lands in PayDate.
cf.Init([new("Name", "Name", type_String), new("Date", "PayDate", type_Date), new("Amount", "Amount", type_Double)]);

int written = 0;
using (var insert = new SQLFastInsert(db) { SendSQLEveryNLines = 2 })
{
    insert.Header_Start("Payments");
    insert.Header_AddColName(cf);
    insert.Header_End();
    while (!cf.EndOfStream)
    {
        cf.GetNextLine();
        insert.Line_Start();
        insert.Line_CopyFrom(cf);
        insert.Line_End();
        written++;
    }
    insert.Close();
}

// LP counts every line cf consumed, header included, so a header and two data lines print 3 lines
// read and 2 rows written.
Console.WriteLine($"Lines read: {cf.LP}, rows written: {written}");
return 0;

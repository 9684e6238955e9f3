/*
 * Tests SQLFastInsert, which collects rows into batched insert statements and sends them through
 * an EF Core context to a temporary database file. Each test instance gets a new file named by a
 * fresh GUID, and Dispose deletes it. An interceptor counts the insert statements and commits that
 * actually run, so the batching can be checked. Use follows a fixed order: Header_Start, column
 * names, Header_End, then Line_Start, values and Line_End for each row, and finally Close to send
 * whatever is left.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using SqlServer;
using Xunit;
using static CydaRio.CSVFile.Column.ColumnTypes;

namespace CydaRio.Tests;

public class SQLFastInsertTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own file.
    /// </summary>
    private readonly string dbFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");

    /// <summary>The stand-in's context, counting the statements and commits that reach SQLite.</summary>
    private class CountingContext(string file) : SqlServerContext("Data Source=" + file + ";Pooling=False")
    {
        public readonly Counter Counter = new();
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The base configuration runs first, and the counting interceptor is added on top of
            // it.
            base.OnConfiguring(optionsBuilder);
            optionsBuilder.AddInterceptors(Counter);
        }
    }

    private class Counter : DbCommandInterceptor, IDbTransactionInterceptor
    {
        public int Inserts, Commits;
        public override int NonQueryExecuted(DbCommand command, CommandExecutedEventData eventData, int result)
        {
            // Only non-query commands whose text starts with lowercase "insert into" count, so the
            // create table statement is left out.
            if (command.CommandText.StartsWith("insert into")) Inserts++;
            return result;
        }
        public void TransactionCommitted(DbTransaction transaction, TransactionEndEventData eventData) => Commits++;
    }

    /// <summary>
    /// The context's connection string turns pooling off, so no pooled connection keeps the file
    /// open when it is deleted.
    /// </summary>
    public void Dispose() => File.Delete(dbFile);

    /// <summary>
    /// Reads the text as a UTF-8 stream with ';' as separator and en-US date and number formats.
    /// </summary>
    private static CSVFile Csv(string text) => new(new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text))), ';', CSVFile.DateAndNumberFormats.UseEnUsFormat, true, true);

    [Fact]
    public void ImportsACsvInSeveralStatementsAndTransactions()
    {
        using var db = new CountingContext(dbFile);
        db.Database.ExecuteSqlRaw("create table Imp(Name text, Day text, Amount real, Qty integer)");
        // Six numbered rows plus a seventh row whose Date, Amount and Qty are empty, so there are
        // seven data lines.
        using var cf = Csv("Name;Date;Amount;Qty\n" + string.Join("\n", Enumerable.Range(1, 6).Select(i => $"N{i};2024-03-{i:00};{i}.5;{i}")) + "\nO'Brien {USB-C};;;\n");
        // Maps each CSV header to a table column with a type; the CSV's Date column goes into the
        // table column Day.
        cf.Init([new("Name", "Name", type_String), new("Date", "Day", type_Date), new("Amount", "Amount", type_Double), new("Qty", "Qty", type_Integer)]);

        using (var fi = new SQLFastInsert(db) { SendSQLEveryNLines = 2, SendNewTranEveryNLines = 4 })
        {
            fi.Header_Start("Imp");
            fi.Header_AddColName(cf);
            fi.Header_End();
            while (!cf.EndOfStream)
            {
                cf.GetNextLine();
                fi.Line_Start();
                fi.Line_CopyFrom(cf);
                fi.Line_End();
            }
            fi.Close();
        }
        Assert.Equal(4, db.Counter.Inserts);
        Assert.Equal(2, db.Counter.Commits);

        var rows = new List<object[]>();
        using var cmd = db.Database.GetDbConnection().CreateCommand();
        cmd.CommandText = "select Name, Day, Amount, Qty from Imp order by rowid";
        db.Database.OpenConnection();
        using (var r = cmd.ExecuteReader())
            while (r.Read()) rows.Add([r[0], r[1], r[2], r[3]]);

        Assert.Equal(7, rows.Count);
        for (int i = 1; i <= 6; i++)
            Assert.Equal(new object[] { "N" + i, $"2024-3-{i} 0:0:0", i + 0.5, (long)i }, rows[i - 1]);
        // The apostrophe and braces arrive unchanged, and the empty typed fields become NULL.
        Assert.Equal(new object[] { "O'Brien {USB-C}", DBNull.Value, DBNull.Value, DBNull.Value }, rows[6]);
    }

    [Fact]
    public void GuardsItsModesColumnsAndUnsentLines()
    {
        using var db = new CountingContext(dbFile);

        // A new instance is in mode 0 and refuses row calls until a header has been started.
        var ex = Assert.Throws<ApplicationException>(() => new SQLFastInsert(db).Line_Start());
        Assert.Equal("Procedure can't be called in mode: 0", ex.Message);

        var noCols = new SQLFastInsert(db);
        noCols.Header_Start("T");
        Assert.Equal("No column was added!", Assert.Throws<ApplicationException>(noCols.Header_End).Message);

        var fi = new SQLFastInsert(db);
        fi.Header_Start("T");
        fi.Header_AddColName("A");
        fi.Header_AddColName("B");
        fi.Header_End();
        fi.Line_Start();
        Assert.Equal("Unknown column name: C", Assert.Throws<ApplicationException>(() => fi.Line_SetString("C", "x")).Message);
        fi.Line_SetString("A", "x");
        // Line_End requires a value for every column declared in the header.
        Assert.Equal("No values for column: B", Assert.Throws<ApplicationException>(fi.Line_End).Message);

        using var cf = Csv("X\n1\n");
        cf.Init([new("X", "A")]);
        cf.GetNextLine();
        // Line_CopyFrom needs a type on every CSV column. The failed copy leaves the row usable,
        // because setting B afterwards lets Line_End succeed.
        Assert.Equal("Column type is required for column: A", Assert.Throws<ApplicationException>(() => fi.Line_CopyFrom(cf)).Message);

        fi.Line_SetString("B", "y");
        fi.Line_End();
        // Disposing while a finished line is still unsent throws with the pending SQL, so Close
        // has to come before Dispose.
        Assert.StartsWith("SQLFastInsert not Closed! SQL not send: insert into T(A, B)", Assert.Throws<ApplicationException>(fi.Dispose).Message);
    }
}

/*
 * Drives CSVFile through in-memory streams: finding the header and mapping columns with Init,
 * reading lines without a header, typed getters under the three date and number formats, the value
 * cache, and who closes the reader on Dispose. Every file is read in the same order: Init or
 * InitNoHeaderLine first, then GetNextLine before each data line's values are read, with LP
 * counting the physical lines consumed.
 */
using CydaRio;
using Xunit;
using static CydaRio.CSVFile.Column.ColumnTypes;

namespace CydaRio.Tests;

public class CSVFileTests
{
    /// <summary>
    /// Uses ';' as separator, and the final true makes the CSVFile close the reader on Dispose.
    /// </summary>
    private static CSVFile Open(string text, CSVFile.DateAndNumberFormats format = CSVFile.DateAndNumberFormats.UseEnUsFormat)
        => new(Reader(text), ';', format, true, true);

    private static StreamReader Reader(string text) => new(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text)));

    /// <summary>
    /// A fixed converter for the tests: any text reads as 1 January of that year, and a number is
    /// the text's length, so "abc" gives 3.
    /// </summary>
    private class Converter : CSVFile_IConverter
    {
        public DateTime? ToDateTime(string s) => new DateTime(int.Parse(s), 1, 1);
        public double? ToDouble(string s) => s.Length;
    }

    [Fact]
    public void ReadsTypedValuesUnderTheHeader()
    {
        // In the US format "1,234.50" reads as 1234.5, " -2 " is trimmed to -2, and an empty Qty
        // gives null.
        using var cf = Open("Name;Date;Amount;Qty\r\nAlpha;2024-03-15;1,234.50;7\r\n\"Beta\";12/31/2023; -2 ;\r\n");
        Assert.True(cf.Init([new("Name", type_String), new("Date", type_Date), new("Amount", type_Double), new("Qty", type_Integer)]));

        cf.GetNextLine();
        Assert.Equal("Alpha", cf.Value_AsString(0));
        Assert.Equal(new DateTime(2024, 3, 15), cf.Value_AsDate(1));
        Assert.Equal(1234.5, cf.Value_AsDouble(2));
        Assert.Equal(7, cf.Value_AsInteger(3));

        cf.GetNextLine();
        Assert.Equal("Beta", cf.Value_AsString(0));
        Assert.Equal(new DateTime(2023, 12, 31), cf.Value_AsDate(1));
        Assert.Equal(-2, cf.Value_AsDouble(2));
        Assert.Null(cf.Value_AsInteger(3));
        Assert.Equal(3, cf.LP);
    }

    [Fact]
    public void InitFindsTheHeaderWithSkipOffsetsAndAlternates()
    {
        // The header is the third line, found through FirstColumnName Id, and SkipColumns 1 drops
        // the leading " x ". Date also accepts the file name Datum, the offset column takes the
        // field just right of Datum (spare), Amount is looked up as Amt, and a column with an
        // empty file name stays unmapped and null.
        using var cf = Open("Report;;\n\n x ;Id;Name;Datum;spare;Amount\n0;1;Ann;2024-03-15;left;12.5\n");
        CSVFile.Column[] cols = [new("Id"), new CSVFile.Column("Date", type_Date).addFile_ColumnName2("Datum"), new("Datum", 1, "Next"), new("Amount", "Amt", type_Double), new("", "Unmapped")];
        Assert.True(cf.Init(cols, SkipColumns: 1, FirstColumnName: "Id"));
        Assert.Equal(3, cf.LP);

        cf.GetNextLine();
        Assert.Equal(["1", "2024-03-15", "left", "12.5", null], Enumerable.Range(0, 5).Select(i => cf[i]));
        Assert.Equal(3, cf.GetColNo("Amt"));
        // Datum resolves to index 1, the first column accepting that file name, not to the offset
        // column at index 2.
        Assert.Equal(1, cf.GetColNo("Datum"));
        Assert.Throws<ApplicationException>(() => cf.GetColNo("Nope"));

        using var quoted = Open("Title\n\"Id\"; Name ;Amount\n7;Ann;2\n");
        Assert.True(quoted.Init([new("Name")], FirstColumnName: "Id"));
        quoted.GetNextLine();
        Assert.Equal("Ann", quoted[0]);

        using var skipped = Open("x;Id;Name\n");
        // A skipped column is not searched, so x is reported as missing.
        Assert.Equal("In file there are missing columns: x", Assert.Throws<ApplicationException>(() => skipped.Init([new("x")], SkipColumns: 1)).Message);
    }

    [Fact]
    public void InitReportsMissingDoubledAndAbsentHeaders()
    {
        using var missing = Open("X;Y;Z\n");
        var ex = Assert.Throws<ApplicationException>(() => missing.Init([new("X"), new("A"), new CSVFile.Column("B").addFile_ColumnName2("B2"), new("C", 1)]));
        // Missing names are joined by ", ", alternate names by '/', and an offset is shown as
        // (+1).
        Assert.Equal("In file there are missing columns: A, B/B2, C(+1)", ex.Message);

        using var doubled = Open("A;\"A\";B\n");
        Assert.Equal("Column name 'A' doubled in file!", Assert.Throws<ApplicationException>(() => doubled.Init([new("A")])).Message);

        using var noData = Open("\nNo data for this day\nA;B\n");
        // Meeting NoDataText before any header makes Init return false instead of throwing; blank
        // lines are passed over.
        Assert.False(noData.Init([new("A")], NoDataText: "No data"));

        using var empty = Open("\n\n");
        Assert.Equal("No header line in file!", Assert.Throws<ApplicationException>(() => empty.Init([new("A")])).Message);
        using var notFound = Open("A;B;C\n");
        Assert.Throws<ApplicationException>(() => notFound.Init([new("A")], FirstColumnName: "Q"));

        using var given = Open("1;2\n");
        // The header is given as a string, so the first file line is already data and LP is 1
        // after reading it.
        Assert.True(given.Init([new("B")], "A;B;C"));
        given.GetNextLine();
        Assert.Equal("2", given[0]);
        Assert.Equal(1, given.LP);
    }

    [Fact]
    public void LinesWithoutHeaderQuotesAndShortLines()
    {
        using var cf = Open("a;\"x;y;z\";b\n1\n");
        // Without a header the offset 5 on Third changes nothing: cf[2] is still b.
        cf.InitNoHeaderLine([new("First"), new("Second"), new("Third", 5)]);
        cf.GetNextLine();
        Assert.Equal(["a", "x;y;z", "b"], new[] { cf[0], cf[1], cf[2] });
        // GetLine joins the fields again without their quotes; on a short line the missing fields
        // are null and are written back empty, as "1;;".
        Assert.Equal("a;x;y;z;b", cf.GetLine());
        Assert.Equal("First;Second;Third", cf.GetHeader());

        cf.GetNextLine();
        Assert.Equal("1", cf[0]);
        Assert.Null(cf[1]);
        Assert.Null(cf.Value_AsDouble(1));
        Assert.Null(cf.Value_AsDate(2));
        Assert.Equal("1;;", cf.GetLine());
        Assert.Equal(2, cf.LP);
        Assert.True(cf.EndOfStream);

        // With ',' as separator a quoted grouped number stays one field and parses as 1234.5.
        using var grouped = new CSVFile(Reader("\"1,234.50\",c\n"), ',', CSVFile.DateAndNumberFormats.UseEnUsFormat, true, true);
        grouped.InitNoHeaderLine([new("N"), new("C")]);
        grouped.GetNextLine();
        Assert.Equal(1234.5, grouped.Value_AsDouble(0));
        Assert.Equal("c", grouped[1]);
    }

    [Fact]
    public void DateAndNumberFormats()
    {
        var line = "15.03.2024;1.234,50;$1900-01-00?;7";
        // UseVelvatorConvertes reads dd.MM.yyyy dates and 1.234,50 numbers, while the US format
        // throws FormatException on both.
        using var pl = Open(line, CSVFile.DateAndNumberFormats.UseVelvatorConvertes);
        pl.InitNoHeaderLine([new("D"), new("N"), new("Z"), new("E")]);
        pl.GetNextLine();
        Assert.Equal(new DateTime(2024, 3, 15), pl.Value_AsDate(0));
        Assert.Equal(1234.5, pl.Value_AsDouble(1));
        Assert.Equal(new DateTime(2024, 3, 15), pl.Value_AsDateUnknownFormat(0, true));

        using var us = Open(line);
        us.InitNoHeaderLine([new("D"), new("N"), new("Z"), new("E")]);
        us.GetNextLine();
        Assert.Equal(new DateTime(1900, 1, 1), us.Value_AsDate(2));
        Assert.Throws<FormatException>(() => us.Value_AsDate(0));
        Assert.Throws<FormatException>(() => us.Value_AsDouble(1));

        // UseExternalConverter throws until ExternalConverter is set, and then sends both dates
        // and numbers through it.
        using var ext = Open("2020;abc", CSVFile.DateAndNumberFormats.UseExternalConverter);
        ext.InitNoHeaderLine([new("D"), new("N")]);
        ext.GetNextLine();
        Assert.Equal("ExternalConverter is nothing!", Assert.Throws<ApplicationException>(() => ext.Value_AsDate(0)).Message);
        Assert.Equal("ExternalConverter is nothing!", Assert.Throws<ApplicationException>(() => ext.Value_AsDouble(1)).Message);
        ext.ExternalConverter = new Converter();
        Assert.Equal(new DateTime(2020, 1, 1), ext.Value_AsDate(0));
        Assert.Equal(3, ext.Value_AsDouble(1));
    }

    [Fact]
    public void ValuesAreCachedUntilChangedOrIgnored()
    {
        using var cf = Open("3.9;\"a\"\"b\"");
        cf.InitNoHeaderLine([new("N"), new("S")]);
        cf.AllowNumbersInQuotationMarks = false;
        cf.GetNextLine();
        // Reading as integer cuts 3.9 to 3; a true second argument bypasses the cached value and
        // parses the text again.
        Assert.Equal(3, cf.Value_AsInteger(0));
        Assert.Equal(3.9, cf.Value_AsDouble(0, true));
        cf.set_NewValue(0, 7.5);
        Assert.Equal(7.5, cf.Value_AsDouble(0));
        // set_NewValue changes only the cached value, so rereading with true still sees the text
        // 3.9, while set_Value replaces the text itself.
        Assert.Equal(3L, cf.Value_AsLong(0, true));
        Assert.Equal(3.9m, cf.Value_AsDecimal(0, true));
        cf.set_Value(0, "-2.5");
        Assert.Equal(-2.5, cf.Value_AsDouble(0));
        Assert.Equal("a\"b", cf.Value_AsString(1));
    }

    [Fact]
    public void DisposeClosesTheReaderOnlyWhenItOwnsIt()
    {
        var kept = Reader("A\n");
        // The fifth constructor argument decides who owns the reader: false leaves it open, true
        // closes it on Dispose.
        new CSVFile(kept, ';', CSVFile.DateAndNumberFormats.UseEnUsFormat, false, false).Dispose();
        Assert.Equal("A", kept.ReadLine());

        var owned = Reader("A\n");
        new CSVFile(owned, ';', CSVFile.DateAndNumberFormats.UseEnUsFormat, false, true).Dispose();
        Assert.Throws<ObjectDisposedException>(() => owned.ReadLine());
    }
}

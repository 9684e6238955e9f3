using CydaRio;
using Xunit;
using static CydaRio.CSVFile.Column.ColumnTypes;

namespace CydaRio.Tests;

public class CSVFileTests
{
    private static CSVFile Open(string text, CSVFile.DateAndNumberFormats format = CSVFile.DateAndNumberFormats.UseEnUsFormat)
        => new(new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(text))), ';', format, true, true);

    [Fact]
    public void ReadsTypedValuesUnderTheHeader()
    {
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
}

using System;

namespace CydaRio
{
    /// <summary>
    /// The caller's own date and number parsing, used by CSVFile when DateAndNumberFormat is
    /// UseExternalConverter.
    /// </summary>
    public interface CSVFile_IConverter
    {
        DateTime? ToDateTime(string s);
        double? ToDouble(string s);
    }
}

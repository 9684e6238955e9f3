/*
 * Reads delimited text from a StreamReader one line at a time and exposes each line's fields
 * through a fixed array of Column descriptors. Init, which finds a header line, or
 * InitNoHeaderLine maps each Column to a field position. GetNextLine then splits the next line,
 * rejoins quoted fields that contain the separator, and fills a per-line value array indexed by
 * the Column's place in that array, not by its field position. Typed getters parse those strings
 * as en-US, through CydaRio.Convert, or through an ExternalConverter, depending on the format
 * chosen in the constructor, and cache each result until the next line is read. Columns must be
 * set before GetNextLine, and GetNextLine must run before any value getter.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

namespace CydaRio
{
    /// <summary>
    /// Owns the reader only when StreamAutoClose is true; see Dispose.
    /// </summary>
    public class CSVFile : IDisposable
    {
        #region constructor

        private readonly StreamReader m_stream;
        private readonly bool m_StreamAutoClose;
        /// <summary>
        /// Counts lines taken from the stream by ReadLine, including the header and skipped blank
        /// lines; lines handed in through CurrString or Prefech are not counted.
        /// </summary>
        private long m_LP;

        /// <summary>
        /// When true, GetNextLine trims each value after unquoting it; header captions in Init are
        /// trimmed regardless of this flag.
        /// </summary>
        private readonly bool m_TrimSpaces;

        /// <summary>
        /// Defaults to true. When false, RemoveQuota returns its input unchanged, so surrounding
        /// quotes stay on header captions and on values.
        /// </summary>
        private bool m_AllowNumbersInQuotationMarks = true;

        public enum DateAndNumberFormats
        {
            UseEnUsFormat,      // normal logic of this class, don't accept other formats than "en-US"
            UseVelvatorConvertes,    // if some th example use ",": 02,02,2024, use in this case: CydaRio.Convert.Str2Date
            UseExternalConverter        // Use External Logic
        }
        /// <summary>
        /// Fixed at construction; selects the parsing branch in Value_AsDate and Value_AsDouble,
        /// and through Value_AsDouble also in the integer, long and decimal getters.
        /// </summary>
        public readonly DateAndNumberFormats DateAndNumberFormat; 
        /// <summary>
        /// Used only with UseExternalConverter; if it is left null, those getters throw
        /// ApplicationException on the first non-empty value.
        /// </summary>
        public CSVFile_IConverter ExternalConverter = null;

        /// <summary>   Initializes a new instance of the CSVFile class.   </summary>
        ///
        /// <param name="Stream">   The stream to read from.  Must not be nothing. </param>
        /// <param name="Separator">    The separator. </param>
        public CSVFile(StreamReader Stream, char Separator,
            DateAndNumberFormats DateAndNumberFormat,
            bool TrimSpaces,
            bool StreamAutoClose)
        {
            // Only the stream is null-checked; the separator can be any char and is used unchanged
            // for both header and line splitting.
            m_stream = Stream ?? throw new ArgumentNullException("Stream");
            m_StreamAutoClose = StreamAutoClose;
            m_Separator = Separator;
            m_LP = 0L;
            m_TrimSpaces = TrimSpaces;
            this.DateAndNumberFormat = DateAndNumberFormat;
        }
        #endregion
        #region "init columns"


        /// <summary>
        /// Describes one wanted field: the caption to look for in the header, optional alternative
        /// captions, an offset added to the found position, an optional DB name used only by
        /// GetColNo, and the type hint kept in ColumnType.
        /// </summary>
        public class Column
        {
            /// <summary>
            /// Marks a column whose position is not known; Init resets every column to this value
            /// and reports any column still holding it as missing.
            /// </summary>
            internal const int NoColNumber = -1;
            public readonly string File_ColumnName;
            public List<string> File_ColumnName2 = new List<string>();

            /// <summary>
            /// Stays 0 for the constructors without an offset. Init adds it to the caption's field
            /// index, so Column("Amount", 1) reads the field right after the "Amount" caption.
            /// </summary>
            public readonly int File_ColumnOffset;
            public readonly string DB_ColumnName;
            public ColumnTypes ColumnType;
            public enum ColumnTypes
            {
                type_Unknown,
                type_String,
                type_Date,
                type_DataUnknownFormat,
                type_Integer,
                type_Double,
                type_Text
            }
            internal int ColNumber = NoColNumber;

            public Column(string ColumnName_File, ColumnTypes ColumnType = ColumnTypes.type_Unknown)
            {
                File_ColumnName = ColumnName_File;
                this.ColumnType = ColumnType;
            }
            public Column(string ColumnName_File, int Offset, ColumnTypes ColumnType = ColumnTypes.type_Unknown)
            {
                File_ColumnName = ColumnName_File;
                File_ColumnOffset = Offset;
                this.ColumnType = ColumnType;
            }
            public Column(string ColumnName_File, string ColumnName_DB, ColumnTypes ColumnType = ColumnTypes.type_Unknown)
            {
                File_ColumnName = ColumnName_File;
                this.ColumnType = ColumnType;
                DB_ColumnName = ColumnName_DB;
            }
            public Column(string ColumnName_File, int Offset, string ColumnName_DB, ColumnTypes ColumnType = ColumnTypes.type_Unknown)
            {
                File_ColumnName = ColumnName_File;
                File_ColumnOffset = Offset;
                this.ColumnType = ColumnType;
                DB_ColumnName = ColumnName_DB;
            }
            /// <summary>
            /// Returns the same instance so alternatives can be chained onto a constructor call;
            /// Init and GetColNo accept any of them as a match.
            /// </summary>
            public Column addFile_ColumnName2(params string[] s)
            {
                this.File_ColumnName2.AddRange(s);
                return this;
            }
        }

        public string ReadLine()
        {
            // Returns null at end of stream without counting; each non-null line increments LP.
            var l = m_stream?.ReadLine();
            if (l != null)
            {
                m_LP += 1L;
            }
            return l;
        }

        private Column[] m_Columns;
        public Column[] Columns
        {
            get
            {
                // Throws until Init or InitNoHeaderLine has set the array.
                if (m_Columns == null)
                {
                    throw new ArgumentNullException("m_Columns");
                }
                return m_Columns;
            }
        }

       

        /// <summary>
        /// Use InitNoHeaderLine if the CSV has no description line
        /// </summary>
        /// <param name="col"></param>
        public void InitNoHeaderLine(Column[] col)
        {
            // Positions are taken straight from the array, so the Column at index 2 reads field 2.
            // Null entries are skipped but still use up a position, and captions and offsets are
            // ignored here.
            m_Columns = col;
            int arrayPos = 0;
            foreach (var co in m_Columns)
            {
                if (co != null)
                    co.ColNumber = arrayPos;
                arrayPos++;
            }
        }
        /// <summary>
        /// Use Init for handle Desciption line in file
        /// </summary>
        /// <param name="col"></param>
        /// <param name="CurrString">If file is opened ans analyzed by Function main: Here the first (auto)read line from there</param>
        /// <param name="NoDataText">If 1st line ahs this text, there is NO DATA</param>
        /// <returns></returns>
        public bool Init(Column[] col,
                         string CurrString = null,
                         int SkipColumns = 0,
                         string FirstColumnName = null,
                         string NoDataText = null
                        )
        {
            // Every column's position is reset first, so a Column array reused across files never
            // keeps a mapping from an earlier call.
            m_Columns = col;

            foreach (var co in m_Columns)
            {
                if (co != null)
                    co.ColNumber = Column.NoColNumber;
            }

            string s;
            string[] e;

            // Header search: blank lines are skipped, a line starting with NoDataText ends the
            // call with false, and without FirstColumnName the first non-blank line is taken as
            // the header. A supplied CurrString is tried only on the first pass and is cleared at
            // the end of each pass, so later passes read from the stream; running out of lines
            // throws.
            do
            {
                s = CurrString ?? ReadLine();
                if (s is null)
                {
                    throw new ApplicationException("No header line in file!");
                }
                if (!string.IsNullOrEmpty(s.Trim()))
                {
                    if (NoDataText != null)
                    {
                        if (s.StartsWith(NoDataText))
                        {
                            return false;       // EXIT here
                        }
                    }


                    e = s.Split(m_Separator);


                    if (FirstColumnName is null)
                    {
                        break;
                    }

                    // Walks back from the last field to find the index of the last non-empty one;
                    // for example, "Id;Name;Date;;" gives 2, while "a;b;;" gives 1 and fails the
                    // check below.
                    var MaxCols = e.GetUpperBound(0);
                    for (; MaxCols >= 0; MaxCols--)
                    {
                        if (!string.IsNullOrEmpty(e[MaxCols]))
                        {
                            break;
                        }
                    }
                    // The caption is looked for only in the first three fields, unquoted and
                    // trimmed as the captions are below. The line must also have a non-empty field
                    // at index 2 or later, otherwise it is skipped as not being the header.
                    if (MaxCols >= 2)
                    {
                        if (RemoveQuota(e[0]).Trim() == (FirstColumnName ?? ""))
                        {
                            break;
                        }
                        if (RemoveQuota(e[1]).Trim() == (FirstColumnName ?? ""))
                        {
                            break;
                        }
                        if (RemoveQuota(e[2]).Trim() == (FirstColumnName ?? ""))
                        {
                            break;
                        }
                    }
                }
                CurrString = null;
            }
            while (true);

            // Maps captions to columns. Fields before SkipColumns are ignored, and the rest are
            // unquoted, trimmed and compared with every column's primary and alternative captions.
            // The stored position is the raw field index plus the offset, counting skipped fields
            // too, so with SkipColumns 1 and header "x;Id;Name", Column("Name", 1) gets 3.
            int CurColNo = 0;
            foreach (var label in e)
            {
                s = label;
                if (CurColNo >= SkipColumns)
                {

                    s = RemoveQuota(s);


                    if (!string.IsNullOrEmpty(s))
                    {
                        s = s.Trim();
                    }

                    foreach (var c in Columns)
                    {
                        if (c != null)
                        {
                             if (!string.IsNullOrEmpty(c.File_ColumnName) || c.File_ColumnName2.Count >0)
                            {
                                if( s == c.File_ColumnName || c.File_ColumnName2.Contains(s) )
                                {
                                    // A column can be matched only once; a second header field
                                    // with the same caption, or two fields matching its primary
                                    // and an alternative name, throws.
                                    if (c.ColNumber != Column.NoColNumber)
                                    {
                                        throw new ApplicationException("Column name '" + s + "' doubled in file!");
                                    }
                                    c.ColNumber = CurColNo + c.File_ColumnOffset;
                                
                            }
                            }
                        }
                    }
                }
                CurColNo += 1;
            }

            // Reuses s to collect every unmatched column that has a caption; columns with neither
            // a caption nor alternatives may stay unmapped without error.
            s = null;
            foreach (var c1 in Columns)
            {
                if (c1 != null)
                {
                    if (c1.ColNumber == Column.NoColNumber)
                    {
                        if (!string.IsNullOrEmpty(c1.File_ColumnName) || c1.File_ColumnName2.Count > 0)
                        {
                            // Builds the reported name as the primary caption plus the
                            // alternatives, separated by "/", with "(+offset)" appended when an
                            // offset is set. For example, Name with alternative Nom and offset 1
                            // becomes "Name/Nom(+1)", and entries are joined with ", ".
                            string s2 = c1.File_ColumnName ?? "";
                            if (c1.File_ColumnName2.Count > 0)
                            {
                                foreach (var s22 in c1.File_ColumnName2)
                                {
                                    s2 += "/" + s22;
                                }
                            }
                            if (s is null)
                            {
                                s = s2;
                            }
                            else
                            {
                                s += ", " + s2;
                            }
                            if (c1.File_ColumnOffset != 0)
                            {
                                s += "(+" + c1.File_ColumnOffset.ToString() + ")";
                            }
                        }
                    }
                }
            }
            if (s != null)
            {
                throw new ApplicationException("In file there are missing columns: " + s);
            }
            // Reached only when every column with a caption was found in the header.
            return true;



        }

        /// <summary>
        /// Reflects only the underlying reader; GetNextLine returns an empty line instead of null
        /// once the stream is exhausted, so reading loops should test this first.
        /// </summary>
        public bool EndOfStream { get { return m_stream.EndOfStream; } }

        #endregion


        #region Next Line

        private char m_Separator;
        public char Separator { get { return m_Separator; } }

        /// <summary>
        /// Returns the index within Columns, which is also the index into the value arrays used by
        /// the getters. It matches the primary caption, an alternative caption or the DB name; the
        /// first match wins, and no match throws.
        /// </summary>
        public int GetColNo(string Name)
        {
            for (int i = 0; i < Columns.Length; i++)
            {
                if (Columns[i] != null && (Columns[i].File_ColumnName == Name || Columns[i].File_ColumnName2.Contains(Name) || Columns[i].DB_ColumnName == Name))
                {
                    return i;
                }
            }
            throw new ApplicationException("No column named: " + Name);
        }

        /// <summary>
        /// Per-line strings, one per Column, filled by GetNextLine; null means the column is
        /// unmapped or the line was too short to reach it.
        /// </summary>
        private string[] m_Values = null;
        /// <summary>
        /// Parsed values cached per column. The flag array tells a cached null (an empty field)
        /// apart from a slot that has not been parsed yet.
        /// </summary>
        private object[] m_NewValues = null;
        private bool[] m_IsNewValuePresent = null;

      

        /// <summary>
        /// Replaces the string and clears the cache flag, so the next typed getter parses the new
        /// text.
        /// </summary>
        public void set_Value(int i, string value)
        {
            if (m_Values == null)
            {
                throw new ArgumentNullException("m_Values");
            }
            m_Values[i] = value;
            m_IsNewValuePresent[i] = false;
        }

        public string this[int i] => get_Value(i);

        public string get_Value(int i)
        {
            if (m_Values == null)
            {
                throw new ArgumentNullException("m_Values");
            }
            return m_Values[i];
        }
        /// <summary>
        /// Stores a typed value that later getters return instead of parsing; it is returned by a
        /// plain cast, so it must match the type of the getter that reads it. GetNextLine must have
        /// run first to create the arrays.
        /// </summary>
        public void set_NewValue(int i, object value)
        {
            m_NewValues[i] = value;
            m_IsNewValuePresent[i] = true;
        }
        /// <summary>
        /// Returns the cached value unless IgnoreCache is set. Otherwise it strips the "?" and "$"
        /// markers, parses according to DateAndNumberFormat and caches the result, even a null one;
        /// an empty or null string gives null without parsing.
        /// </summary>
        public DateTime? Value_AsDate(int i, bool IgnoreCache = false)
        {
            if (m_Values == null)
            {
                throw new ArgumentNullException("m_Values");
            }
            if (IgnoreCache == false && m_IsNewValuePresent[i])
            {
                return (DateTime?)m_NewValues[i];
            }

            string s = m_Values[i];
            DateTime? ret = null;

            if (string.IsNullOrEmpty(s) == false)
            {
                var s2 = s.Replace(Faq_Marker, "");
                s2 = s2.Replace(Euro_Marker, "");

                switch (DateAndNumberFormat)
                {
                    case DateAndNumberFormats.UseEnUsFormat:
                        // These spellings stand for day zero of January 1900, which DateTime
                        // cannot hold, so they are mapped to 1900-01-01 instead of being passed to
                        // the parser.
                        if (s2 == "1900-01-00" || s2 == "1900/01/00" || s2 == "1/0/00" || s2 == "Jan 0, 1900" || s2 == "0 Jan 00")
                        {
                            ret = DateTime.Parse("1900-01-01");
                            break;


                        }
                        // Parse errors surface as FormatException; AllowWhiteSpaces lets padded
                        // values such as " 3/14/2024 " through.
                        ret = DateTime.Parse(s2, new System.Globalization.CultureInfo("en-US"), System.Globalization.DateTimeStyles.AllowWhiteSpaces);
                        break;
                    case DateAndNumberFormats.UseVelvatorConvertes:
                        ret = CydaRio.Convert.Str2Date(s2);
                        break;
                    case DateAndNumberFormats.UseExternalConverter:
                        if (ExternalConverter == null)
                        {
                            throw new ApplicationException("ExternalConverter is nothing!");
                        }
                        ret = ExternalConverter.ToDateTime(s2);
                        break;
                    default:
                        ret = null;
                        break;
                }
            }

            m_NewValues[i] = ret;
            m_IsNewValuePresent[i] = true;

            return ret;
        }


        private const string Euro_Marker = "$";

        private const string Faq_Marker = "?";


        /// <summary>
        /// Always uses CydaRio.Convert.Str2Date after removing the markers, whatever
        /// DateAndNumberFormat says, and shares the same cache slot as the other getters.
        /// </summary>
        public DateTime? Value_AsDateUnknownFormat(int i, bool IgnoreCache = false)
        {
            if (m_Values == null)
            {
                throw new ArgumentNullException("m_Values");
            }
            if (IgnoreCache == false && m_IsNewValuePresent[i])
            {
                return (DateTime?)m_NewValues[i];
            }

            string s = m_Values[i];
            DateTime? ret = null;

            if (string.IsNullOrEmpty(s) == false)
            {
                ret = Convert.Str2Date((s.Replace(Faq_Marker, "")).Replace(Euro_Marker, ""));
            }
            m_NewValues[i] = ret;
            m_IsNewValuePresent[i] = true;

            return ret;
        }

        /// <summary>
        /// Goes through Value_AsDouble, passing IgnoreCache on; that call first caches the double,
        /// and the integer then overwrites the slot. The cast truncates toward zero, so "2.7" gives
        /// 2 and "-2.7" gives -2.
        /// </summary>
        public int? Value_AsInteger(int i, bool IgnoreCache = false)
        {
            if (IgnoreCache == false && m_IsNewValuePresent[i])
            {
                return (int?)m_NewValues[i];
            }

            int? ret = null;

            double? d = Value_AsDouble(i, IgnoreCache);
            if (d.HasValue == false)
            {
                ret = null;
            }
            else
            {
                ret = (int)d.Value;
            }

            m_NewValues[i] = ret;
            m_IsNewValuePresent[i] = true;

            return ret;
        }

        /// <summary>
        /// Follows the same path as Value_AsInteger but keeps a long, so "1,234.9" under en-US
        /// gives 1234.
        /// </summary>
        public long? Value_AsLong(int i, bool IgnoreCache = false)
        {
            if (IgnoreCache == false && m_IsNewValuePresent[i])
            {
                return (long?)m_NewValues[i];
            }

            long? ret = null;

            double? d = Value_AsDouble(i, IgnoreCache);
            if (d.HasValue)
            {
                ret = (long)d.Value;
            }

            m_NewValues[i] = ret;
            m_IsNewValuePresent[i] = true;

            return ret;
        }
        /// <summary>
        /// The text passes through double before the decimal conversion, so digits beyond what a
        /// double holds are already gone.
        /// </summary>
        public decimal? Value_AsDecimal(int i, bool IgnoreCache = false)
        {
            if (IgnoreCache == false && m_IsNewValuePresent[i])
            {
                return (decimal?)m_NewValues[i];
            }

            decimal? ret = null;

            double? d = Value_AsDouble(i, IgnoreCache);
            if (d.HasValue)
            {
                ret = (decimal)d.Value;
            }

            m_NewValues[i] = ret;
            m_IsNewValuePresent[i] = true;

            return ret;
        }
        /// <summary>
        /// For UseEnUsFormat the parse happens here. The markers are removed first, so "$1,234.50"
        /// becomes "1,234.50" and gives 1234.5; thousands separators, a sign, a decimal point, an
        /// exponent and surrounding whitespace are allowed, and anything else throws
        /// FormatException. An empty value gives a cached null.
        /// </summary>
        public double? Value_AsDouble(int i, bool IgnoreCache = false)
        {
            if (m_Values == null)
            {
                throw new ArgumentNullException("m_Values");
            }
            if (IgnoreCache == false && m_IsNewValuePresent[i])
            {
                return (double?)m_NewValues[i];
            }

            double? ret = null;

            string s = m_Values[i];

            if (!string.IsNullOrEmpty(s))
            {
                if (m_Values == null)
                {
                    throw new ArgumentNullException("m_Values");
                }
                var s2 = s;
                s2 = s2.Replace(Faq_Marker, "");
                s2 = s2.Replace(Euro_Marker, "");

                switch (DateAndNumberFormat)
                {
                    case DateAndNumberFormats.UseEnUsFormat:
                        ret = double.Parse(s2, System.Globalization.NumberStyles.AllowLeadingWhite | System.Globalization.NumberStyles.AllowTrailingWhite | System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowExponent, new System.Globalization.CultureInfo("en-US"));
                        break;
                    case DateAndNumberFormats.UseVelvatorConvertes:
                        // Str2Dbl receives its TwoDigitsAfterPoint option; how that option affects
                        // the result is decided inside Convert.
                        ret = CydaRio.Convert.Str2Dbl(s2, Convert.Str2Dbl_Digits.TwoDigitsAfterPoint);
                        break;
                    case DateAndNumberFormats.UseExternalConverter:
                        if (ExternalConverter == null)
                        {
                            throw new ApplicationException("ExternalConverter is nothing!");
                        }
                        ret = ExternalConverter.ToDouble(s2);
                        break;
                }
            }

            m_NewValues[i] = ret;
            m_IsNewValuePresent[i] = true;

            return ret;
        }

        /// <summary>
        /// Checks the cache but never writes to it, so a value stored with set_NewValue changes
        /// what this returns, while ordinary reads always come from the raw string.
        /// </summary>
        public string Value_AsString(int i, bool IgnoreCache = false)
        {
            if (m_Values == null)
            {
                throw new ArgumentNullException("m_Values");
            }
            if (IgnoreCache == false && m_IsNewValuePresent[i])
            {
                return (string)m_NewValues[i];
            }

            string s = m_Values[i];

            if (!string.IsNullOrEmpty(s))
            {
                if (m_Values == null)
                {
                    throw new ArgumentNullException("m_Values");
                }
                // A value still wrapped in quotes loses them, and doubled quotes inside collapse
                // to one. Strings.Mid is 1-based, so Mid(s, 2, Length - 2) drops the first and
                // last characters: "a""b" wrapped in quotes becomes a"b. GetNextLine already
                // removes the outer quotes unless AllowNumbersInQuotationMarks is false.
                if (s.StartsWith(@"""") && s.EndsWith(@""""))
                {
                    s = Strings.Mid(s, 2, Math.Max(s.Length - 2, 0)).Replace(@"""""", @"""");
                }
            }
            return s;
        }


        /// <summary>   True if allow numbers in quotation marks, false if not.  </summary>
        public bool AllowNumbersInQuotationMarks { set { m_AllowNumbersInQuotationMarks = value; } get { return m_AllowNumbersInQuotationMarks; } }

        /// <summary>   Lines processed.   </summary>
        public long LP { get { return m_LP; } }

        /// <summary>
        /// Removes one pair of enclosing quotes only when both ends are quotes; doubled quotes
        /// inside are left as they are.
        /// </summary>
        private string RemoveQuota(string s)
        {
            if (m_AllowNumbersInQuotationMarks)
            {
                if (s.StartsWith(@"""") & s.EndsWith(@""""))
                {
                    return s.Substring(1, s.Length - 2);
                }
                else
                {
                    return s;
                }
            }
            else
            {
                return s;
            }
        }

        /// <summary>   Gets the next line.   </summary>
        /// <returns>   The CSV line. </returns>
        /// 
        public string GetNextLine(string Prefech = null)
        {
            // Requires Init or InitNoHeaderLine. A Prefech line is processed instead of reading
            // one and is not counted in LP; at end of stream the line is treated as empty.
            if (m_Columns == null)
            {
                throw new ArgumentNullException("m_Columns");
            }
            string line;
            if (Prefech is null)
            {
                line = ReadLine() ?? "";
            }
            else
            {
                line = Prefech;
            }

            var r = line.Split(m_Separator);
            int maxcol = r.GetUpperBound(0);
            m_Values = null;
            // New arrays for every line discard the previous line's values and cached parses;
            // their length is the Columns count, not the field count.
            m_Values = new string[m_Columns.GetUpperBound(0) + 1];
            m_NewValues = new object[m_Columns.GetUpperBound(0) + 1];
            m_IsNewValuePresent = new bool[m_Columns.GetUpperBound(0) + 1];

            // Rejoins fields that were split at a separator inside quotes. A field that ends with
            // a quote but doesn't start with one, or is a lone quote, is appended to the field
            // before it with the separator put back. The fields after it shift left and maxcol
            // shrinks. Walking backwards lets a value split into several parts merge step by step.
            // Example: a,"x,y,z",b splits into a | "x | y | z" | b; i=3 gives a | "x | y,z" | b,
            // then i=2 gives a | "x,y,z" | b, so maxcol goes from 4 to 2.
            for (int i = maxcol; i >= 1; i += -1)
            {
                if (!string.IsNullOrEmpty(r[i])
                    && ((!r[i].StartsWith(@"""") && r[i].EndsWith(@"""")) || (r[i].StartsWith(@"""") && r[i].Length == 1)))
                {
                    r[i - 1] = r[i - 1] + m_Separator + r[i];
                    for (int j = i, loopTo = maxcol - 1; j <= loopTo; j++)
                    {
                        r[j] = r[j + 1];
                    }
                    maxcol -= 1;
                }
            }

            int ColumnCount = m_Columns.GetUpperBound(0);
            for (int i = 0; i <= ColumnCount; i++)
            {
                var column = m_Columns[i];
                if( column != null)
                {
                    if(column.ColNumber != Column.NoColNumber)
                    {
                        // Fields beyond the end of a short line leave the value null, so getters
                        // return null for that column.
                        if (column.ColNumber <= maxcol)
                        {
                            // Unquoting happens before trimming, so a quoted value with spaces
                            // outside the quotes keeps its quotes even when TrimSpaces is set.
                            var v2 = RemoveQuota(r[column.ColNumber]);
                            if (m_TrimSpaces)
                            {
                                v2 = v2.Trim();
                            }
                            m_Values[i] = v2;
                        }
                    }
                }
            }

            // Returns the raw line as read, before it was split and rejoined.
            return line;
        }

        #endregion
       

        /// <summary>
        /// Joins the primary captions of all Columns with the separator, writing an empty field for
        /// null entries and leaving out alternatives; the columns must have been set.
        /// </summary>
        public string GetHeader()
        {
            var sb = new StringBuilder();

            var firstcol = true;
            foreach (var col in m_Columns)
            {
                if (!firstcol)
                {
                    sb.Append(Separator);
                }
                else
                {
                    firstcol = false;
                }
                sb.Append(col?.File_ColumnName ?? "");
            }
            return sb.ToString();
        }

  
        /// <summary>
        /// Joins the current line's string values in Columns order, not file order, writing empty
        /// fields for unmapped columns; parsed values and set_NewValue values are not used.
        /// </summary>
        public string GetLine()
        {
            var sb = new StringBuilder();

            var firstcol = true;
            foreach (var col in m_Values)
            {
                if (!firstcol)
                {
                    sb.Append(Separator);
                }
                else
                {
                    firstcol = false;
                }
                sb.Append(col ?? "");
            }
            return sb.ToString();
        }

        #region "IDisposable Support"
        private bool disposedValue; // To detect redundant calls
        
        /// <summary>
        /// The stream is disposed only when StreamAutoClose was true; otherwise the caller keeps
        /// ownership and must close it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_stream != null)
            {
                if (m_StreamAutoClose == true)
                {
                    m_stream.Dispose();
                }
            }

            if (!disposedValue)
            {
            }
            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}

/*
 * Converts between loosely formatted text and typed values, following Polish amount and letter
 * conventions. Str2Dbl and Str2Date parse amounts and dates from imported text. The *SQLStr
 * methods build literal fragments to concatenate into SQL text, and the epoch methods count
 * seconds or milliseconds from 1970-01-01. RoundQty snaps quantities to a multiple, and HSVtoColor
 * feeds both HSVtoHtml overloads. The only shared state is the public separator arrays, and no
 * call order is needed.
 */
using MimeKit;
using Microsoft.VisualBasic;
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CydaRio
{
    public static class Convert
    {
        public enum Str2Dbl_Digits
        {
            NoDigitsAfterPoint = 0,
            TwoDigitsAfterPoint = 2,
            ThreeDigitsAfterPoint_Always = 3
        }
        public static char[] LIST_SEPARATORS = [',', ';', '\r', '\n', '\t'];
        public static char[] LIST_SEPARATORS_WITHOUT_COMMA = [';', '\r', '\n', '\t'];
        public static string[] LIST_LINESEPARATORS = ["\r\n", "\r", "\n"];

        /// <summary>
        /// Drops the comma when the current culture's decimal separator is a comma, so "1,5;2,5"
        /// splits into "1,5" and "2,5" rather than four pieces.
        /// </summary>
        public static char[] LIST_SEPARATORS_ForNumberLists()
        {
            if (CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator == ",")
                return LIST_SEPARATORS_WITHOUT_COMMA;
            else
                return LIST_SEPARATORS;
        }
        /// <summary>
        /// s must not be null, since Trim is called on it. Quotes, spaces, non-breaking spaces,
        /// '?', '$' and a three-letter currency suffix are stripped, and a trailing minus moves to
        /// the front. Conversion.Val then reads the leading number with '.' as the decimal point.
        /// </summary>
        public static double Str2Dbl(string s, Str2Dbl_Digits ThreeDigitsAfterPoint = Str2Dbl_Digits.TwoDigitsAfterPoint)
        {
            s = s.Trim();
            if ((s.Length >= 2) && (s.StartsWith("\"") && s.EndsWith("\"")))
                s = s.Substring(1, s.Length - 2);
            // Example: "1 234,56 PLN" loses its spaces here and its letters below, leaving
            // "1234,56", which the default mode turns into 1234.56.
            s = s.Replace(" ", "");
            s = s.Replace("\u00A0", ""); //non-breakable space (hex = A0)
            s = s.Replace("?", "");
            s = s.Replace("$", "");

            //In Polish cash may be in the form: xxx.xxPLN
            if ((s.Length > 3) && Char.IsLetter(s[s.Length - 1]) && Char.IsLetter(s[s.Length - 2]) && Char.IsLetter(s[s.Length - 3]))
                s = s.Substring(0, s.Length - 3);

            //Sometimes - is represented in the end of value - (for negative cash).
            if (s.EndsWith("-"))
                s = "-" + s.Substring(0, s.Length - 1);

            // The mode says where a comma must sit to be the decimal point, and Mid is 1-based. In
            // two-digit mode, Mid(s, Len-2, 1) is the third character from the end. In "12.123,45"
            // that is the comma, so dots go and the comma becomes a point. In "12,123.45" it is
            // not, so commas are dropped. Both give 12123.45.
            switch (ThreeDigitsAfterPoint)
            {
                case Str2Dbl_Digits.ThreeDigitsAfterPoint_Always:
                    if ((s.Length > 3) && (Strings.Mid(s, Strings.Len(s) - 3, 1) == ","))
                    {
                        // 12.123,45
                        s = Strings.Replace(s, ".", "", 1, -1, CompareMethod.Binary) ?? "";     // 12123,45
                        s = Strings.Replace(s, ",", ".", 1, -1, CompareMethod.Binary) ?? "";    // 12123.45 
                    }
                    else
                        s = Strings.Replace(s, ",", "", 1, -1, CompareMethod.Binary) ?? "";
                    break;
                case Str2Dbl_Digits.TwoDigitsAfterPoint:
                    if ((s.Length > 2) && (Strings.Mid(s, Strings.Len(s) - 2, 1) == ","))
                    {
                        // 12.123,45
                        s = Strings.Replace(s, ".", "", 1, -1, CompareMethod.Binary) ?? "";    // 12123,45
                        s = Strings.Replace(s, ",", ".", 1, -1, CompareMethod.Binary) ?? "";   // 12123.45 
                    }
                    else
                        s = Strings.Replace(s, ",", "", 1, -1, CompareMethod.Binary) ?? "";
                    break;
                // Both '.' and ',' count as group separators here, so "1.234" and "1,234" both
                // give 1234.
                case Str2Dbl_Digits.NoDigitsAfterPoint:
                    s = Strings.Replace(s, ".", "", 1, -1, CompareMethod.Binary) ?? "";
                    s = Strings.Replace(s, ",", "", 1, -1, CompareMethod.Binary) ?? "";
                    break;
                default:
                    throw new ArgumentException("ThreeDigitsAfterPoint");
            }
            return Conversion.Val(s);
        }
        /// <summary>
        /// Text with no digit returns null. Text that does not fit the chosen layout makes
        /// ParseExact throw FormatException rather than return null.
        /// </summary>
        public static DateTime? Str2Date(string d)
        {
            d = d.Trim();
            if ((d.Length >= 2) && (d.StartsWith("\"") && d.EndsWith("\"")))
                d = d.Substring(1, d.Length - 2);

            d = d.Replace("-", ".");

            bool IsEmpty = true;
            for (int i = 0; i <= d.Length - 1; i++)
            {
                char c = d[i];
                if ((c >= '0') && (c <= '9'))
                {
                    IsEmpty = false;
                    break;
                }
            }
            if (IsEmpty)
                return null;

            // The layout is chosen by shape. A '/' selects M/d/yyyy. Dots at positions 2 and 5
            // select day-first, with a two-digit year only at exactly 8 characters. Anything else
            // is read year-first. For example, "2021-11-05" becomes "2021.11.05" and is read
            // year-first, while "05-11-21" is read as dd.MM.yy.
            if (d.IndexOf("/") >= 0)
                return DateTime.ParseExact(d, "M/d/yyyy", new CultureInfo("en-US"), DateTimeStyles.AllowWhiteSpaces);
            else if ((d.Substring(2, 1) == ".") && (d.Substring(5, 1) == "."))
            {
                if (d.Length == 8)
                    return DateTime.ParseExact(d, "dd.MM.yy", new CultureInfo("en-US"), DateTimeStyles.AllowWhiteSpaces);
                else
                    return DateTime.ParseExact(d, "dd.MM.yyyy", new CultureInfo("en-US"), DateTimeStyles.AllowWhiteSpaces);
            }
            else
                return DateTime.ParseExact(d, "yyyy.MM.dd", new CultureInfo("en-US"), DateTimeStyles.AllowWhiteSpaces);
        }
        /// <summary>
        /// Normalises any mix of separators into a ", " list, so "a;b\n c," gives "a, b, c". Null
        /// or empty input returns null, but input of only separators or blanks returns an empty
        /// string.
        /// </summary>
        public static string? Str2CommaStr(string? s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            StringBuilder ret = new StringBuilder();
            foreach (string s2 in s.Split(LIST_SEPARATORS, StringSplitOptions.RemoveEmptyEntries))
            {
                s = s2;
                s = s.Trim();
                if (!string.IsNullOrEmpty(s))
                {
                    if (ret.Length > 0)
                        ret.Append(", ");
                    ret.Append(s);
                }
            }
            return ret.ToString();
        }
        /// <summary>
        /// Spells an amount digit by digit from its en-US "N2" text. Each digit becomes a word
        /// prefixed with '*', the point adds the currency word, and group commas fall to the
        /// default case. For example, 1234.5 is read from "1,234.50".
        /// </summary>
        public static string Slownie(double d)
        {
            // http://objectmix.com/dotnet/187665-numbers-words-c.html
            StringBuilder ret = new StringBuilder();
            string s = d.ToString("N2", new CultureInfo("en-US"));
            bool fractional = false;
            for (int i = 0; i <= s.Length - 1; i++)
            {
                string c = s.Substring(i, 1) ?? "";
                switch (c)
                {
                    case "0":
                        ret.Append("*zero");
                        break;
                    case "1":
                        ret.Append("*jeden");
                        break;
                    case "2":
                        ret.Append("*dwa");
                        break;
                    case "3":
                        ret.Append("*trzy");
                        break;
                    case "4":
                        ret.Append("*cztery");
                        break;
                    case "5":
                        ret.Append("*piec");
                        break;
                    case "6":
                        ret.Append("*szesc");
                        break;
                    case "7":
                        ret.Append("*siedem");
                        break;
                    case "8":
                        ret.Append("*osiem");
                        break;
                    case "9":
                        ret.Append("*dziewiec");
                        break;
                    case ".":
                        ret.Append("*złotych");
                        fractional = true;
                        break;
                    default:
                        break;
                }
            }
            if (fractional)
                ret.Append("*groszy");
            else
                ret.Append("złotych*0/100");
            return ret.ToString();
        }
        /// <summary>
        /// The invariant culture always makes '.' the decimal point. With digits requested, the
        /// group commas of "N" are removed, so 1234.5 with 2 gives "1234.50". Zero or negative
        /// DigitsAfterPoint uses "G". Null gives "".
        /// </summary>
        public static string Dbl2Str(double? d, int DigitsAfterPoint = 0)
        {
            if (!d.HasValue)
                return "";
            if (DigitsAfterPoint > 0)
                return d.Value.ToString("N" + DigitsAfterPoint.ToString(), System.Globalization.CultureInfo.InvariantCulture).Replace(",", "");
            else
                return d.Value.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Same rules as Dbl2Str, for decimal values.
        /// </summary>
        public static string Dec2Str(decimal? d, int DigitsAfterPoint = 0)
        {
            if (!d.HasValue)
                return "";
            if (DigitsAfterPoint > 0)
                return d.Value.ToString("N" + DigitsAfterPoint.ToString(), System.Globalization.CultureInfo.InvariantCulture).Replace(",", "");
            else
                return d.Value.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Measures the DateTime as it stands, whatever its Kind, with no time-zone conversion. The
        /// int cast drops fractional seconds.
        /// </summary>
        public static int DateToSec(this System.DateTime input)
        {
            return (int)input.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds;
        }
        public static System.DateTime DateFromSec(int input)
        {
            return (new System.DateTime(1970, 1, 1)).AddSeconds(input);
        }
        /// <summary>
        /// Millisecond counterpart of DateToSec with a long result, so 1970-01-01 00:00:01.5 gives
        /// 1500.
        /// </summary>
        public static long DateToMilliSec(this System.DateTime input)
        {
            return (long)input.Subtract(new System.DateTime(1970, 1, 1)).TotalMilliseconds;
        }
        public static System.DateTime DateFromMilliSec(long input)
        {
            return (new System.DateTime(1970, 1, 1)).AddMilliseconds(input);
        }
        /// <summary>
        /// Replaces each character the current platform forbids in file names with '-', keeping the
        /// length. Null or empty input is returned unchanged.
        /// </summary>
        public static string? NameToFileName(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            char[] badchars = Path.GetInvalidFileNameChars();
            foreach (char badchar in badchars)
                s = s.Replace(badchar, '-');
            return s;
        }
        /// <summary>
        /// Looks the type up from the file name's extension through MimeKit.
        /// </summary>
        public static string FileName2MimeType(string FileName)
        {
            return MimeTypes.GetMimeType(FileName);
        }
        /// <summary>
        /// Maps each Polish diacritic letter to its plain letter, keeping case and length. Both ż
        /// and ź become z, and other characters are copied as is, so "Łódź" gives "Lodz".
        /// </summary>
        public static string? Polish2NonPolish(string? s)
        {
            if (string.IsNullOrEmpty(s))
                return s;
            StringBuilder ret = new StringBuilder(s.Length);
            foreach (char znak0 in s)
            {
                char znak = znak0;
                if (znak == Strings.AscW("ą"))
                    znak = 'a';
                else if (znak == Strings.AscW("Ą"))
                    znak = 'A';
                else if (znak == Strings.AscW("ć"))
                    znak = 'c';
                else if (znak == Strings.AscW("Ć"))
                    znak = 'C';
                else if (znak == Strings.AscW("ę"))
                    znak = 'e';
                else if (znak == Strings.AscW("Ę"))
                    znak = 'E';
                else if (znak == Strings.AscW("ł"))
                    znak = 'l';
                else if (znak == Strings.AscW("Ł"))
                    znak = 'L';
                else if (znak == Strings.AscW("ń"))
                    znak = 'n';
                else if (znak == Strings.AscW("Ń"))
                    znak = 'N';
                else if (znak == Strings.AscW("ó"))
                    znak = 'o';
                else if (znak == Strings.AscW("Ó"))
                    znak = 'O';
                else if (znak == Strings.AscW("ś"))
                    znak = 's';
                else if (znak == Strings.AscW("Ś"))
                    znak = 'S';
                else if (znak == Strings.AscW("ż"))
                    znak = 'z';
                else if ((znak == Strings.AscW("\u008FŻ")) || (znak == 379)) // 379 = AscW('Ż')
                    znak = 'Z';
                else if (znak == Strings.AscW("ź"))
                    znak = 'z';
                else if (znak == Strings.AscW("Ź"))
                    znak = 'Z';

                ret.Append(znak, 1);
            }
            return ret.ToString();
        }
        public static DateTime Date2DateWithoutTime(DateTime d)
        {
            return d.Date;
        }
        /// <summary>
        /// Month and day are unpadded, so 5 March 2021 gives "3/5/2021", the M/d/yyyy layout that
        /// Str2Date reads.
        /// </summary>
        public static string Date2USAStr(DateTime? d)
        {
            if (d.HasValue)
                return String.Format("{0}/{1}/{2:0000}", d.Value.Month, d.Value.Day, d.Value.Year);
            else
                return "";
        }
        /// <summary>
        /// Keeps only the time of day, placed on 1900-01-01. NoCurrentDateDefault parses the short
        /// time text onto 0001-01-01, and adding 1899 years reaches 1900. Seconds are lost when the
        /// culture's short time pattern omits them.
        /// </summary>
        public static DateTime Date2SQLTimeWithoutDate(DateTime d)
        {
            //zamiana czasu na SQL Time
            return (DateTime.Parse(d.ToShortTimeString(), DateTimeFormatInfo.CurrentInfo, DateTimeStyles.NoCurrentDateDefault)).AddYears(1899);
        }
        /// <summary>
        /// Doubles each single quote and wraps the result, so O'Brien becomes 'O''Brien'. Null
        /// becomes the unquoted keyword null.
        /// </summary>
        public static string Str2SQLStr(string? s)
        {
            if (s == null)
                return "null";
            return '\'' + s.Replace("'", "''") + '\'';
        }
        public static string Dbl2SQLStr(double? d, int DigitsAfterPoint = 0)
        {
            if (!d.HasValue)
                return "null";
            else
                return Dbl2Str(d, DigitsAfterPoint);
        }
        /// <summary>
        /// Wraps the text in CONVERT with style 120, padded with spaces for concatenation.
        /// Milliseconds are dropped and parts are unpadded, as in "2021-3-5 9:7:3". A year-1 value
        /// is treated as a bare time and put on 1899-12-30.
        /// </summary>
        public static string Date2SQLStr(DateTime? d)
        {
            if (!d.HasValue)
                return "null";
            if (d.Value.Year <= 1)
                return " CONVERT(DATETIME, '1899-12-30 " + d.Value.Hour.ToString() + ":" + d.Value.Minute.ToString() + ":" + d.Value.Second.ToString() + "', 120) ";
            else
                return " CONVERT(DATETIME, '" + d.Value.Year.ToString() + "-" + d.Value.Month.ToString() + "-" + d.Value.Day.ToString() + " " + d.Value.Hour.ToString() + ":" + d.Value.Minute.ToString() + ":" + d.Value.Second.ToString() + "', 120) ";
        }

        /// <summary>
        /// Same parts and year-1 rule as Date2SQLStr, but as a bare quoted literal without CONVERT.
        /// </summary>
        public static string Date2YMDSQLStr(DateTime? d)
        {
            if (!d.HasValue)
                return "null";
            if (d.Value.Year <= 1)
                return " '1899-12-30 " + d.Value.Hour.ToString() + ":" + d.Value.Minute.ToString() + ":" + d.Value.Second.ToString() + "' ";
            else
                return " '" + d.Value.Year.ToString() + "-" + d.Value.Month.ToString() + "-" + d.Value.Day.ToString() + " " + d.Value.Hour.ToString() + ":" + d.Value.Minute.ToString() + ":" + d.Value.Second.ToString() + "' ";
        }
        /// <summary>
        /// '-' is quoted as a literal, so the culture's date separator does not matter, and
        /// single-digit parts are allowed. With AllowTime, a ':' tries the minute layout and then
        /// the seconds layout. The result has Kind Local.
        /// </summary>
        public static bool TryDateParse(string s, out DateTime d, bool AllowTime)
        {
            if (AllowTime && (s != null) && (s.IndexOf(":") >= 0))
            {
                return (DateTime.TryParseExact(s, "yyyy'-'M'-'d H:m", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out d)) || /*2021-11-11 16:39*/
                       (DateTime.TryParseExact(s, "yyyy'-'M'-'d H:m:s", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out d)); /*2021-11-11 16:39:22*/
            }
            else
                return DateTime.TryParseExact(s, "yyyy'-'M'-'d", CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out d); /*2021-11-11*/
        }
        /// <summary>
        /// Returns the first space-separated word made only of digits, and ret keeps its old value
        /// on false. For example, in "ab 12x 345 6" the words "ab" and "12x" are skipped and "345"
        /// is returned.
        /// </summary>
        public static bool FindFirstInteger(string s, ref string ret)
        {
            for (int i = 0; i < s.Length;)
            {
                char c = s[i];
                if ((c >= '0') && (c <= '9'))
                {
                    bool found = true;
                    int j;
                    for (j = i + 1; j <= s.Length - 1; j++)
                    {
                        char c2 = s[j];
                        if (c2 == ' ')
                            break;
                        if ((c2 < '0') || (c2 > '9'))
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                    {
                        ret = s.Substring(i, j - i);
                        return true;
                    }
                    else
                        i = j - 1;
                }
                i = s.IndexOf(" ", i + 1);
                if (i < 0)
                    break;
                else
                    i++;
            }
            return false;
        }


        public enum RoundQty_Metods
        {
            round_up = 0, /* Round up */
            round_to_nearest_except_to_0 = 1, /* Round to nearest */
            round_to_nearest = 2, /* ZERO to zero */
            round_down_except_to_0 = 3, /* Round down*/
            round_down = 4 /* ZERO to zero */
        }
        /// <summary>
        /// Rounds the absolute value and restores the sign. With MultiQty 6, round_up turns 7 into
        /// 12 and -7 into -12. round_to_nearest turns 8 into 6 and 9 into 12. round_down truncates
        /// toward zero, so 11 gives 6 and -7 gives -6. A MultiQty of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static int RoundQty(int Qty, int MultiQty, RoundQty_Metods metod)
        {
            switch (metod)
            {
                case RoundQty_Metods.round_up:
                    return Math.Sign(Qty) * ((Math.Abs(Qty) + MultiQty - 1) / MultiQty) * MultiQty;
                case RoundQty_Metods.round_to_nearest:
                    return Math.Sign(Qty) * ((Math.Abs(Qty) + MultiQty / 2) / MultiQty) * MultiQty;
                case RoundQty_Metods.round_to_nearest_except_to_0:
                    // A nonzero quantity below one multiple becomes one signed multiple, so 2
                    // gives 6. A Qty of 0 still gives 0.
                    if (Math.Abs(Qty) < MultiQty)
                        return MultiQty * Math.Sign(Qty);
                    else
                        return Math.Sign(Qty) * ((Math.Abs(Qty) + MultiQty / 2) / MultiQty) * MultiQty;
                case RoundQty_Metods.round_down_except_to_0:
                    if (Math.Abs(Qty) < MultiQty)
                        return MultiQty * Math.Sign(Qty);
                    else
                        return (Qty / MultiQty) * MultiQty;
                case RoundQty_Metods.round_down:
                    return (Qty / MultiQty) * MultiQty;
                default:
                    throw new ApplicationException("Unknown RoundQty metod: " + ((int)metod).ToString());
            }
        }
        /// <summary>
        /// Null and empty both become null, while whitespace is kept.
        /// </summary>
        public static string? Empty2Null(string? s)
        {
            if (string.IsNullOrEmpty(s))
                return null;
            return s;
        }
        /// <summary>Convert HSV values to a .NET Color.</summary>
        /// <remarks><see href="http://www.codeproject.com/KB/cs/hsvtorgb.aspx#heading0005" /></remarks>
        /// <param name="H">The H component (0-359).</param>
        /// <param name="S">The S component (0-100).</param>
        /// <param name="V">The V component (0-100).</param>
        /// <code>
        /// //create a ShapeFill with color 
        /// imggenObj.FillMethod = ImgGen.FillMethods.NoFill;
        /// imggenObj.LinePen.Color = CydaRio.Convert.HSVtoColor(120, 50, 100);
        /// imggenObj.LinePen.Width = 5;
        /// imggenObj.Rectangle(30, 30, 100, 100);
        /// imggenObj.ToFile("TestHSV.jpg");
        /// </code>
        public static Color HSVtoColor(int H, int S, int V)
        {
            // S and V are scaled to 0..1. Zero saturation gives a grey at level V whatever the
            // hue.
            decimal dH = H;
            decimal dS = (decimal)S / 100;
            decimal dV = (decimal)V / 100;
            decimal dR = 0;
            decimal dG = 0;
            decimal dB = 0;
            if (dS == 0)
            {
                dR = dV;
                dG = dV;
                dB = dV;
            }
            else
            {
                // H/60 gives the sector and dF the position inside it. M is the lowest component,
                // N falls and K rises across the sector. Example H=120, S=50, V=100: sector 2 with
                // M and K at 0.5. H=360 lands in sector 6, handled like 0, while higher sectors
                // match no case and stay black.
                decimal dtH = dH / 60;
                int iS = (int)Math.Round(Math.Floor(dtH));
                decimal dF = dtH - iS;
                decimal M = dV * (1 - dS);
                decimal N = dV * (1 - (dS * dF));
                decimal K = dV * (1 - (dS * (1 - dF)));
                switch (iS)
                {
                    case 0:
                    case 6:
                        dR = dV;
                        dG = K;
                        dB = M;
                        break;
                    case 1:
                        dR = N;
                        dG = dV;
                        dB = M;
                        break;
                    case 2:
                        dR = M;
                        dG = dV;
                        dB = K;
                        break;
                    case 3:
                        dR = M;
                        dG = N;
                        dB = dV;
                        break;
                    case 4:
                        dR = K;
                        dG = M;
                        dB = dV;
                        break;
                    case 5:
                        dR = dV;
                        dG = M;
                        dB = N;
                        break;
                }
            }
            // Each component is scaled to 0..255 and rounded half away from zero, so the example
            // above gives (128, 255, 128).
            dR *= 255;
            dG *= 255;
            dB *= 255;
            return Color.FromArgb((int)Math.Round(Math.Round(dR, MidpointRounding.AwayFromZero)), (int)Math.Round(Math.Round(dG, MidpointRounding.AwayFromZero)), (int)Math.Round(Math.Round(dB, MidpointRounding.AwayFromZero)));
        }
        public static string HSVtoHtml(int H, int S, int V)
        {
            // Uppercase #RRGGBB, so 120, 50, 100 gives "#80FF80".
            Color c = Convert.HSVtoColor(H, S, V);
            return string.Format("#{0:X2}{1:X2}{2:X2}", c.R, c.G, c.B);
        }
        /// <summary>
        /// Clamps Value to min..max and maps it linearly onto a hue from FromColor to ToColor at
        /// full saturation and value. Missing values or an empty range give white. For example,
        /// Value 25 in 0..100 from hue 0 to 120 gives hue 30, "#FF8000". The int cast truncates
        /// fractional hues.
        /// </summary>
        public static string HSVtoHtml(decimal? Value, decimal? min, decimal? max, int FromColor, int ToColor)
        {
            //tło
            if (!Value.HasValue || !min.HasValue || !max.HasValue || (max.Value == min.Value))
                return "#ffffff";

            decimal H;
            if (Value < min)
                Value = min;
            if (Value > max)
                Value = max;
            H = (Value.Value - min.Value) / (max.Value - min.Value);
            H = FromColor + (H * (ToColor - FromColor));
            return Convert.HSVtoHtml((int)H, 100, 100);
        }
    }
}

/*
 * String helpers modelled on Basic's Mid, Left and Right that clamp over-long lengths instead of
 * throwing. Others count or cut lines on Environment.NewLine and replace characters that file
 * names cannot contain. Left and Right need a non-null string, while Left2 and Right2 return null
 * unchanged.
 */
using System;

namespace CydaRio
{
    public static class StringExtension
    {
        /// <summary>
        /// Returns empty when Start is at or past the end. A negative Start still reaches Substring
        /// and throws.
        /// </summary>
        public static String Mid(this String s, int Start)
        {
            if (Start >= s.Length) return "";
            return s.Substring(Start);
        }

        public static String Mid(this String s, int Start, int Len)
        {
            if (Start >= s.Length) return "";
            // Clamps the length to the characters left, e.g. "abcdef".Mid(4, 5) gives "ef".
            if (Start + Len > s.Length) Len = s.Length - Start;
            return s.Substring(Start, Len);
        }

        public static String Left(this String s, int chars)
        {
            if (s.Length <= chars) return s;
            return s.Substring(0, chars);
        }

        public static String Left2(this String s, int chars)
        {
            if (s == null) return s;
            if (s.Length <= chars) return s;
            return s.Substring(0, chars);
        }

        /// <summary>
        /// "abcdef".Right(2) gives "ef"; a count at or above the length returns the whole string.
        /// </summary>
        public static String Right(this String s, int chars)
        {
            if (s.Length <= chars) return s;
            return s.Substring(s.Length - chars);
        }
        public static String Right2(this String s, int chars)
        {
            if (s == null) return s;
            if (s.Length <= chars) return s;
            return s.Substring(s.Length - chars);
        }
        public static String OurCheckAndAddNewLineOnEnd(this String s)
        {
            if (s != null)
            {
                if (!s.EndsWith(Environment.NewLine))
                    s += Environment.NewLine;
            }
            return s;
        }

        /// <summary>
        /// A final line counts only if text follows the last separator. With a \n separator, "a\nb"
        /// gives 2, "a\n" gives 1, and an empty or null string gives 0.
        /// </summary>
        public static int OurGetLineCount(this String s)
        {
            int ret = 0;
            if (s != null)
            {
                var pos = 0;
                while (true)
                {
                    var pos1 = pos;
                    pos = s.IndexOf(Environment.NewLine, pos);
                    if (pos < 0)
                    {
                        if (pos1 < s.Length)
                            ret++;
                        break;
                    }
                    pos += Environment.NewLine.Length;
                    ret++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Keeps at most MaxLines lines, each with its separator, and appends CutSufix only when
        /// text was cut. With a \n separator, "a\nb\nc" and MaxLines 2 give "a\nb\n" plus the
        /// suffix. MaxLines 0 leaves only the suffix for non-empty text, and a negative value
        /// returns the string unchanged.
        /// </summary>
        public static string OurGetMaxLines(this String s, int MaxLines, string CutSufix)
        {
            if (s != null)
            {
                if (MaxLines >= 0)
                {
                    var pos = 0;
                    for (; MaxLines > 0; MaxLines--)
                    {
                        var pos1 = s.IndexOf(Environment.NewLine, pos);
                        if (pos1 < 0)
                        {
                            pos = s.Length;
                            break;
                        }
                        else
                        {
                            pos = pos1 + Environment.NewLine.Length;
                        }
                    }

                    if (pos < s.Length)
                        s = s.Substring(0, pos) + CutSufix;
                }
            }
            return s;
        }

        /// <summary>
        /// Runs string.Replace once per listed character. Null or empty input is returned as is.
        /// </summary>
        public static String Replace(this String s, char[] Characters, char newChar)
        {
            if (!string.IsNullOrEmpty(s))
            {
                foreach (var c in Characters)
                    s = s.Replace(c, newChar);
            }
            return s;
        }

        /// <summary>
        /// The invalid set comes from Path.GetInvalidFileNameChars and depends on the operating
        /// system.
        /// </summary>
        public static String PrepareAsFileName(this String s, char newChar)
        {
            return Replace(s, System.IO.Path.GetInvalidFileNameChars(), newChar);
        }
    }
}

/*
 * Converts text between plain text, a small bracket markup and HTML for display and email.
 * OurFormatMultiLineText and FormatPlainTextAsHtml encode plain text and turn its line breaks and
 * spaces into HTML. OurFormatBBCodeAsHtml and OurRemoveBBCodes translate or drop tags such as [b]
 * and [red], and ConvertHtmlToPlainText strips tags. CheclAndConvertPlainTextToHtml uses
 * CheckIfPlainText to decide whether a body still needs the plain-text conversion.
 */
using Microsoft.VisualBasic;
using System;
using System.IO;
using System.Numerics;
using System.Text;
using System.Web;

namespace CydaRio
{
    public static class HtmlHelper
    {
        /// <summary>
        /// Cuts the text to MaxLines through OurGetMaxLines first and HTML-encodes it afterwards,
        /// so the search and replacements below work on encoded text.
        /// </summary>
        public static string OurFormatMultiLineText(this string s, int MaxLines = -1, string CutSuffix = "", bool NonBreakSpaces = true, string SearchingText = null)
        {
            if (s != null)
            {
                s = HttpUtility.HtmlEncode(s.OurGetMaxLines(MaxLines, CutSuffix));
                if (s != null)
                {
                    // Both forms are replaced so that CR LF becomes <br/> whether or not the
                    // encoder escaped it. A lone line feed is not converted.
                    s = s.Replace("&#xD;&#xA;", "<br/>");
                    s = s.Replace("\r\n", "<br/>");
                    // This runs after encoding, so the ampersands added here are not escaped
                    // again.
                    if (NonBreakSpaces)
                        s = s.Replace(" ", "&nbsp;");

                    // Only the first match is wrapped in <b>. The match runs against the encoded
                    // text, so with NonBreakSpaces a SearchingText containing a space finds
                    // nothing, and one containing characters such as & or < matches only in its
                    // encoded form.
                    if (SearchingText != null)
                    {
                        int pos = s.IndexOf(SearchingText);
                        if (pos >= 0)
                            s = s.Substring(0, pos) + "<b>" + SearchingText + "</b>" + s.Substring(pos + SearchingText.Length);
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Encoding first leaves the bracket tags intact, because HtmlEncode does not change '[' or
        /// ']', and angle brackets typed in the text come out as entities. Tags match in any case,
        /// so [B] works like [b], and every color tag closes with the same &lt;/span&gt;.
        /// </summary>
        public static string OurFormatBBCodeAsHtml(this string s, bool Encode = true)
        {
            if (s != null)
            {
                if (Encode)
                    s = HttpUtility.HtmlEncode(s);

                s = s.Replace("[b]", "<b>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/b]", "</b>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[u]", "<u>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/u]", "</u>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[i]", "<i>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/i]", "</i>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[center]", "<center>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/center]", "</center>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[red]", "<span style=\"color:red;\">", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/red]", "</span>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[blue]", "<span style=\"color:blue;\">", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/blue]", "</span>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[green]", "<span style=\"color:green;\">", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/green]", "</span>", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[nl]", "<br/>", StringComparison.CurrentCultureIgnoreCase);
            }
            return s;
        }

        /// <summary>
        /// Removes the same tags that OurFormatBBCodeAsHtml translates. [nl] becomes a space so the
        /// words around it do not run together.
        /// </summary>
        public static string OurRemoveBBCodes(this string s)
        {
            if (s != null)
            {
                s = s.Replace("[b]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/b]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[u]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/u]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[i]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/i]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[center]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/center]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[red]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/red]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[blue]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/blue]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[green]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[/green]", "", StringComparison.CurrentCultureIgnoreCase);
                s = s.Replace("[nl]", " ", StringComparison.CurrentCultureIgnoreCase);
            }
            return s;
        }

        /// <summary>
        /// Keeps only the text outside &lt;...&gt; tags; entities such as &amp;amp; are not
        /// decoded. Example: "a&lt;b&gt;c&lt;/b&gt;" gives "ac". A '&lt;' with no later '&gt;' ends
        /// the output, so "x &lt; y" gives "x ". Null or whitespace input is returned unchanged.
        /// </summary>
        public static string ConvertHtmlToPlainText(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return s;

            StringBuilder r = new StringBuilder();
            int pos = 0;
            while (pos < s.Length)
            {
                int start = s.IndexOf("<", pos);
                if (start < 0)
                {
                    r.Append(s.Substring(pos));
                    break;
                }
                r.Append(s.Substring(pos, start - pos));
                int end = s.IndexOf(">", start + 1);
                if (end < 0)
                    break;

                pos = end + 1;
            }
            return r.ToString();
        }

        public static string CheclAndConvertPlainTextToHtml(string s)
        {
            if (CheckIfPlainText(s))
                return FormatPlainTextAsHtml(s);
            else
                return s;
        }

        /// <summary>
        /// Text counts as plain when it has no closing tag and no self-closing mark, so
        /// "&lt;b&gt;bold" is plain while "a&lt;br/&gt;b" is HTML. Null counts as plain.
        /// </summary>
        public static bool CheckIfPlainText(string s)
        {
            return s == null || (s.IndexOf("</") < 0 && s.IndexOf("/>") < 0);
        }

        /// <summary>
        /// Null gives null. Otherwise the overload below writes into a StringBuilder through a
        /// StringWriter.
        /// </summary>
        public static string FormatPlainTextAsHtml(string s)
        {
            if (s == null)
                return null;
            StringBuilder sb = new StringBuilder();
            TextWriter output = new StringWriter(sb);
            FormatPlainTextAsHtml(s, output);
            return sb.ToString();
        }

        /// <summary>
        /// Encodes character by character: a line feed becomes &lt;br/&gt; and the HTML special
        /// characters become entities. In a run of spaces, the first stays a space and each later
        /// one becomes &amp;nbsp;. Example: "a   b" gives "a &amp;nbsp;&amp;nbsp;b".
        /// </summary>
        public static void FormatPlainTextAsHtml(string s, TextWriter output)
        {
            if (s != null)
            {
                int len = s.Length;
                char previousChar = '\0';

                int lastCharIndex = len - 1;
                for (int i = 0; i <= lastCharIndex; ++i)
                {
                    char c = s[i];
                    bool encode = true;
                    switch (c)
                    {
                        case '\n':
                            output.Write("<br/>");
                            encode = false;
                            break;
                        case '\r':
                            // Ignore '\r' characters - "<br/>" will be added on '\n' processing
                            encode = false;
                            break;
                        case ' ':
                            if (previousChar == ' ')
                            {
                                output.Write("&nbsp;");
                                encode = false;
                            }
                            break;
                        case '"':
                            output.Write("&quot;"); // can use "&#34;"
                            encode = false;
                            break;
                        case '&':
                            output.Write("&amp;");
                            encode = false;
                            break;
                        case '<':
                            output.Write("&lt;");
                            encode = false;
                            break;
                        case '>':
                            output.Write("&gt;");
                            encode = false;
                            break;
                        default:
                            // Characters from 0xA0 up to 'Ā' are written as decimal references
                            // to their code points. All other characters are written unchanged.
                            if ((c >= '\x00A0') && (c < 'Ā'))
                            {
                                output.Write("&#");
                                output.Write(((int)c).ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
                                output.Write(";");
                                encode = false;
                            }
                            break;
                    }
                    if (encode)
                        output.Write(c);
                    // The raw character is kept even when it was replaced, so a space after a
                    // space is detected whatever was written for either.
                    previousChar = c;
                }
            }
        }
    }
}

/*
 * Extension methods that append indented HTML for emails and reports to a StringBuilder. Each line
 * is indented by two spaces per Level. Start methods write their tag and then raise Level through
 * the ref parameter, and End methods lower it before writing, so calls must be paired in nesting
 * order for the closing tags to line up. Methods that only write content take Level by value. Text
 * for headings, paragraphs and cells is HTML-encoded, while styles and link URLs are inserted as
 * given.
 */
using System.Text;
using System.Web;

namespace CydaRio
{
    public static class HtmlBuilder
    {
        /// <summary>
        /// Writes &lt;html&gt; at the current depth and raises Level by one, so content follows one
        /// step deeper; EndHtml undoes this.
        /// </summary>
        public static void StartHtml(this StringBuilder sb, ref int Level)
        {
            sb.Append(' ', Level * 2);
            sb.Append("<html>");
            sb.AppendLine();
            Level += 1;
        }
        public static void StartBody(this StringBuilder sb, ref int Level)
        {
            sb.Append(' ', Level * 2);
            sb.Append("<body>");
            sb.AppendLine();
            Level += 1;
        }

        /// <summary>
        /// Level is passed by value here: a heading adds one line at the current depth and leaves
        /// the depth unchanged.
        /// </summary>
        public static void PutTextH1(this StringBuilder sb, string Text, int Level)
        {
            sb.Append(' ', Level * 2);
            sb.Append("<h1>");
            sb.Append(HttpUtility.HtmlEncode(Text));
            sb.Append("</h1>");
            sb.AppendLine();
        }
        public static void PutTextH2(this StringBuilder sb, string Text, int Level)
        {
            sb.Append(' ', Level * 2);
            sb.Append("<h2>");
            sb.Append(HttpUtility.HtmlEncode(Text));
            sb.Append("</h2>");
            sb.AppendLine();
        }
        public static void PutTextH3(this StringBuilder sb, string Text, int Level)
        {
            sb.Append(' ', Level * 2);
            sb.Append("<h3>");
            sb.Append(HttpUtility.HtmlEncode(Text));
            sb.Append("</h3>");
            sb.AppendLine();
        }
        public static void PutTextH4(this StringBuilder sb, string Text, int Level)
        {
            sb.Append(' ', Level * 2);
            sb.Append("<h4>");
            sb.Append(HttpUtility.HtmlEncode(Text));
            sb.Append("</h4>");
            sb.AppendLine();
        }
        /// <summary>
        /// The opening &lt;p&gt; sits on its own line. The text starts unindented on the next line
        /// and ends with &lt;/p&gt;.
        /// </summary>
        public static void PutParagraf(this StringBuilder sb, string Text, int Level)
        {
            sb.Append(' ', Level * 2);
            sb.AppendLine("<p>");
            sb.Append(HttpUtility.HtmlEncode(Text));
            sb.Append("</p>");
            sb.AppendLine();
        }

        /// <summary>
        /// TableStyle is added after the fixed border rules inside the style attribute, so its
        /// declarations win where they repeat a property. Close the table with Table_EndTable.
        /// </summary>
        public static void Table_StartTable(this StringBuilder sb, string TableStyle, ref int Level)
        {
            sb.Append(' ', Level * 2);
            sb.AppendLine($"<table style=\"border: 1px solid black; border-collapse: collapse; {TableStyle}\"> ");
            Level += 1;
        }
        /// <summary>
        /// Opens both the table and its header row, raising Level by two; Table_EndHeader then
        /// lowers it by one, leaving rows one level inside the table. Example at Level 1:
        /// &lt;table&gt; at 2 spaces, &lt;tr&gt; at 4, header cells at 6, &lt;/tr&gt; at 4, and
        /// Table_EndTable later writes &lt;/table&gt; at 2.
        /// </summary>
        public static void Table_StartTableAndHeader(this StringBuilder sb, string TableStyle, ref int Level)
        {
            sb.Append(' ', Level * 2);
            sb.AppendLine($"<table style=\"border: 1px solid black; border-collapse: collapse; {TableStyle}\"> ");
            Level += 1;
            sb.Append(' ', Level * 2);
            sb.AppendLine("<tr>");
            Level += 1;
        }
        public static void Table_PutColumn(this StringBuilder sb, string ColName, int Level)
        {
            sb.Append(' ', Level * 2);
            sb.Append("<th style=\"border: 1px solid black; border-collapse: collapse; padding: 4px;\">");
            sb.Append(HttpUtility.HtmlEncode(ColName));
            sb.Append("</th>");
            sb.AppendLine();
        }
        /// <summary>
        /// Writes one header cell per name, in array order, all at the same depth.
        /// </summary>
        public static void Table_PutColumn(this StringBuilder sb, string[] ColNames, int Level)
        {
            foreach (var ColName in ColNames)
                Table_PutColumn(sb, ColName, Level);
        }
        /// <summary>
        /// Closes only the header row; the table stays open for Table_StartRow calls.
        /// </summary>
        public static void Table_EndHeader(this StringBuilder sb, ref int Level)
        {
            Level -= 1;
            sb.Append(' ', Level * 2);
            sb.Append("</tr>");
            sb.AppendLine();
        }
        public static void Table_StartRow(this StringBuilder sb, ref int Level)
        {
            sb.Append(' ', Level * 2);
            sb.Append("<tr>");
            sb.AppendLine();
            Level += 1;
        }
        /// <summary>
        /// With Border false, only the padding is kept, for cells without grid lines.
        /// </summary>
        public static void Table_PutText(this StringBuilder sb, string Text, int Level, bool Border = true)
        {
            sb.Append(' ', Level * 2);
            if (Border)
                sb.Append("<td style=\"border: 1px solid black; border-collapse: collapse; padding: 4px;\">");
            else
                sb.Append("<td style=\"padding: 4px;\">");
            sb.Append(HttpUtility.HtmlEncode(Text));
            sb.Append("</td>");
            sb.AppendLine();
        }
        public static void Table_PutRight(this StringBuilder sb, string Text, int Level, bool Border = true)
        {
            sb.Append(' ', Level * 2);
            if (Border)
                sb.Append("<td style=\"border: 1px solid black; border-collapse: collapse; padding: 4px; text-align:right\">");
            else
                sb.Append("<td style=\"padding: 4px; text-align:right\">");
            sb.Append(HttpUtility.HtmlEncode(Text));
            sb.Append("</td>");
            sb.AppendLine();
        }
        /// <summary>
        /// Centered cells use 2px padding, compared with 4px for the other cell kinds.
        /// </summary>
        public static void Table_PutCenter(this StringBuilder sb, string Text, int Level, bool Border = true)
        {
            sb.Append(' ', Level * 2);
            if (Border)
                sb.Append("<td style=\"border: 1px solid black; border-collapse: collapse; padding: 2px; text-align:center\">");
            else
                sb.Append("<td style=\"padding: 2px; text-align:center\">");
            sb.Append(HttpUtility.HtmlEncode(Text));
            sb.Append("</td>");
            sb.AppendLine();
        }

        /// <summary>
        /// Must follow Table_StartRow. It lowers Level first so that &lt;/tr&gt; lines up with its
        /// &lt;tr&gt;.
        /// </summary>
        public static void Table_EndRow(this StringBuilder sb, ref int Level)
        {
            Level -= 1;
            sb.Append(' ', Level * 2);
            sb.Append("</tr>");
            sb.AppendLine();
        }
        public static void Table_EndTable(this StringBuilder sb, ref int Level)
        {
            Level -= 1;
            sb.Append(' ', Level * 2);
            sb.AppendLine("</table>");
        }

        public static void EndBody(this StringBuilder sb, ref int Level)
        {
            Level -= 1;
            sb.Append(' ', Level * 2);
            sb.Append("</body>");
            sb.AppendLine();
        }
        public static void EndHtml(this StringBuilder sb, ref int Level)
        {
            Level -= 1;
            sb.Append(' ', Level * 2);
            sb.Append("</html>");
            sb.AppendLine();
        }

        /// <summary>
        /// Written at the current position with no indentation. URL goes into the href without
        /// encoding; Name is encoded.
        /// </summary>
        public static void Link(this StringBuilder sb, string URL, string Name)
        {
            sb.Append("<a href=\"");
            sb.Append(URL);
            sb.Append("\">");
            sb.Append(HttpUtility.HtmlEncode(Name));
            sb.Append("</a>");
            sb.AppendLine();
        }

        /// <summary>
        /// Writes a div rather than a p, with an optional inline style taken as given. Without a
        /// style, the tag reads "&lt;div &gt;".
        /// </summary>
        public static void Paragraph(this StringBuilder sb, string Text, string Style = null)
        {
            sb.Append("<div ");
            if (Style != null)
            {
                sb.Append("style=\"");
                sb.Append(Style);
                sb.Append("\"");
            }
            sb.Append('>');
            sb.Append(HttpUtility.HtmlEncode(Text));
            sb.Append("</div>");
            sb.AppendLine();
        }
    }
}

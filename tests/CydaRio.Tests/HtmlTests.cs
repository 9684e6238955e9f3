/*
 * Tests the StringBuilder extensions that write an HTML page and the HtmlHelper string extensions
 * that format, strip and detect markup, comparing exact output. The builder calls share one int
 * nesting level: start and end calls take it by ref and raise or lower it, while content calls
 * take it by value and only read it. Each level indents two spaces, and balanced calls must bring
 * the level back to zero.
 */
using System.Text;
using Xunit;

namespace CydaRio.Tests;

public class HtmlTests
{
    [Fact]
    public void HtmlBuilderWritesAnIndentedEncodedPage()
    {
        var sb = new StringBuilder();
        // Nesting counter threaded through every builder call below; each start call raises it by
        // one and the matching end call lowers it.
        int level = 0;
        sb.StartHtml(ref level);
        sb.StartBody(ref level);
        sb.PutTextH1("A & B", level);
        sb.PutTextH2("H2", level);
        sb.PutTextH3("H3", level);
        sb.PutTextH4("H4", level);
        // PutParagraf indents only its opening tag. The encoded text and the closing tag follow on
        // the next line with no indent, as the expected "<p>" and "&lt;p&gt;</p>" lines show.
        sb.PutParagraf("<p>", level);
        sb.Table_StartTableAndHeader("width: 100%", ref level);
        sb.Table_PutColumn(["Name", "Qty"], level);
        sb.Table_EndHeader(ref level);
        sb.Table_StartRow(ref level);
        sb.Table_PutText("x<y", level);
        // Passing false drops the border part of the cell style and keeps only padding and
        // alignment. Centered cells use 2px padding where the other cells use 4px.
        sb.Table_PutRight("12", level, false);
        sb.Table_PutCenter("c", level);
        sb.Table_PutCenter("d", level, false);
        sb.Table_EndRow(ref level);
        sb.Table_EndTable(ref level);
        // An empty style still leaves the trailing "; " inside the table's style attribute. Every
        // opening table tag also ends with a space before the line break.
        sb.Table_StartTable("", ref level);
        sb.Table_StartRow(ref level);
        sb.Table_PutText("plain", level, false);
        sb.Table_PutRight("r", level);
        sb.Table_EndRow(ref level);
        sb.Table_EndTable(ref level);
        // Link and Paragraph ignore the nesting level and write at column zero. Link HTML-encodes
        // the link text but leaves the href as given, and Paragraph without a style writes "<div
        // >".
        sb.Link("http://x.test/?a=1&b=2", "Go & see");
        sb.Paragraph("text", "color: red");
        sb.Paragraph("none");
        sb.EndBody(ref level);
        sb.EndHtml(ref level);

        // Shared start of the bordered cell style; each expected cell line appends its own padding
        // and alignment.
        const string td = "<td style=\"border: 1px solid black; border-collapse: collapse; padding: ";
        // The final empty element makes every line, the last one included, end with
        // Environment.NewLine.
        var expected = string.Join(Environment.NewLine,
            "<html>",
            "  <body>",
            "    <h1>A &amp; B</h1>",
            "    <h2>H2</h2>",
            "    <h3>H3</h3>",
            "    <h4>H4</h4>",
            "    <p>",
            "&lt;p&gt;</p>",
            "    <table style=\"border: 1px solid black; border-collapse: collapse; width: 100%\"> ",
            "      <tr>",
            "        <th style=\"border: 1px solid black; border-collapse: collapse; padding: 4px;\">Name</th>",
            "        <th style=\"border: 1px solid black; border-collapse: collapse; padding: 4px;\">Qty</th>",
            "      </tr>",
            "      <tr>",
            "        " + td + "4px;\">x&lt;y</td>",
            "        <td style=\"padding: 4px; text-align:right\">12</td>",
            "        " + td + "2px; text-align:center\">c</td>",
            "        <td style=\"padding: 2px; text-align:center\">d</td>",
            "      </tr>",
            "    </table>",
            "    <table style=\"border: 1px solid black; border-collapse: collapse; \"> ",
            "      <tr>",
            "        <td style=\"padding: 4px;\">plain</td>",
            "        " + td + "4px; text-align:right\">r</td>",
            "      </tr>",
            "    </table>",
            "<a href=\"http://x.test/?a=1&b=2\">Go &amp; see</a>",
            "<div style=\"color: red\">text</div>",
            "<div >none</div>",
            "  </body>",
            "</html>",
            "");
        Assert.Equal(expected, sb.ToString());
        Assert.Equal(0, level);
        // One script bind updateHeaderPosition to the window's scroll event, the other to
        // scrolling inside .table-responsive containers.
        Assert.Contains("$(window).on('scroll', updateHeaderPosition);", HtmlTableFixedHeaders.GetJavascriptOnLoad());
        Assert.Contains("$('.table-responsive').on('scroll', updateHeaderPosition);", HtmlTableFixedHeaders.GetJavascriptOnLoad_TableResponsive());
    }

    [Fact]
    public void HtmlHelperFormatsAndStripsText()
    {
        // Traced: the space becomes &nbsp;, <b> is encoded, the line break becomes <br/>, "line2"
        // is wrapped in <b> because it matches the last argument, and the third line is cut after
        // two lines and replaced by "...".
        Assert.Equal("a&nbsp;&lt;b&gt;<br/><b>line2</b><br/>...", "a <b>\r\nline2\r\nline3".OurFormatMultiLineText(2, "...", true, "line2"));
        Assert.Equal("a b<br/>c", "a b\r\nc".OurFormatMultiLineText(NonBreakSpaces: false));
        // Null input gives null back rather than an empty string.
        Assert.Null(((string)null).OurFormatMultiLineText());

        // Tag names match in any case, so [B] closes with [/b]. By default plain text is
        // HTML-encoded, color tags become styled spans and [nl] becomes <br/>.
        Assert.Equal("<b>bold</b> &lt;x&gt; <span style=\"color:red;\">r</span><br/>", "[B]bold[/b] <x> [red]r[/red][nl]".OurFormatBBCodeAsHtml());
        // Passing false leaves the text between tags unencoded.
        Assert.Equal("<b><x></b>", "[b]<x>[/B]".OurFormatBBCodeAsHtml(false));
        Assert.Equal("<i>i</i> &amp; <center><u>u</u></center><span style=\"color:blue;\">b</span><span style=\"color:green;\">g</span>", "[i]i[/i] & [center][u]u[/u][/center][blue]b[/blue][green]g[/green]".OurFormatBBCodeAsHtml(true));
        // Every tag, [nl] included, is removed with nothing put in its place.
        Assert.Equal("bold r end iucbg", "[B]bold[/b] [red]r[/red][nl]end [i]i[/I][u]u[/u][center]c[/center][blue]b[/blue][green]g[/green]".OurRemoveBBCodes());

        // Tags are removed, even an unclosed "<br" at the end, while entities such as &amp; stay
        // encoded. Whitespace-only input comes back unchanged.
        Assert.Equal("Hi there &amp; x", HtmlHelper.ConvertHtmlToPlainText("<p>Hi <b>there</b></p> &amp; x<br"));
        Assert.Equal(" ", HtmlHelper.ConvertHtmlToPlainText(" "));

        // Text counts as plain unless it holds a closed tag pair or a self-closing tag, so a lone
        // "<b>" and null are both plain.
        Assert.True(HtmlHelper.CheckIfPlainText("<b>x"));
        Assert.True(HtmlHelper.CheckIfPlainText(null));
        Assert.False(HtmlHelper.CheckIfPlainText("<b>x</b>"));
        Assert.False(HtmlHelper.CheckIfPlainText("a<br/>b"));
        // Text already judged to be HTML is returned unchanged.
        Assert.Equal("<p>x</p>", HtmlHelper.CheclAndConvertPlainTextToHtml("<p>x</p>"));
        // Traced: CRLF becomes <br/>, in a run of spaces the first stays and the rest become
        // &nbsp;, and the markup characters are encoded. ä becomes a numeric reference while ż
        // stays literal.
        Assert.Equal("a<br/>b &nbsp;&nbsp;c &lt;d&gt; &amp; &quot;e&quot; &#228; ż", HtmlHelper.CheclAndConvertPlainTextToHtml("a\r\nb   c <d> & \"e\" ä ż"));
        Assert.Null(HtmlHelper.FormatPlainTextAsHtml(null));
    }
}

/*
 * Supplies two JavaScript snippets, returned as verbatim strings, that keep each table's thead in
 * view while scrolling by shifting it with a CSS transform. Both need jQuery and a page header
 * element that contains a nav. Each defines updateHeaderPosition and binds it to a scroll event,
 * so it is meant to run once after the page loads.
 */
namespace CydaRio
{
    public class HtmlTableFixedHeaders
    {
        /// <summary>
        /// Window-scroll variant. A table whose top has passed above the nav's bottom edge while
        /// its bottom is still below the viewport top (-height &lt; y &lt; navHeight) gets its
        /// thead shifted by navHeight - y. For example, a 60px nav and a table top at -140 give
        /// translateY(200px). Any other table has its transform cleared. Doubled quotes are escapes
        /// inside the verbatim string.
        /// </summary>
        public static string GetJavascriptOnLoad()
        {
            return @"
            function updateHeaderPosition() {
                $('table').each(function () {
                    var table = this,
                        thead = $(table).find('thead');
                    //alert(window.document.getElementsByTagName('header').item(0).getBoundingClientRect().height);

                    var PageHeaderHeightPx = window.document.getElementsByTagName('header').item(0).getElementsByTagName('nav').item(0).getBoundingClientRect().height;

                    var bt = table.getBoundingClientRect();
                    if (-bt.height < bt.y && bt.y  < PageHeaderHeightPx)
                        //thead.style.transform = ""translate(0,"" + (-bt.y + PageHeaderHeightPx) + ""px)"";
                        thead.css({
                            'z-index': 100,
                            'transform': 'translateY(' + (-bt.y + PageHeaderHeightPx) + 'px)',
                            '-webkit-transform': 'translateY(' + (-bt.y + PageHeaderHeightPx) + 'px)'
                        });
                    else
                        //thead.style.transform = ""none"";
                        thead.css({
                                'transform': 'none',
                                '-webkit-transform': 'none'
                            });
                });
            }
            $(window).on('scroll', updateHeaderPosition);
            ";
        }



        /// <summary>
        /// Variant for tables inside scrolling .table-responsive containers. The thead moves by
        /// parent.y - table.y, which keeps it at the container's top edge. It reacts only to the
        /// containers' scroll events, not to window scrolling.
        /// </summary>
        public static string GetJavascriptOnLoad_TableResponsive()
        {
            return @"
            function updateHeaderPosition() {
                $('table').each(function () {
                    var table = this,
                        thead = $(table).find('thead'),
                        parent = this.parentElement;
                    //alert(parent.getName());

                    var PageHeaderHeightPx = window.document.getElementsByTagName('header').item(0).getElementsByTagName('nav').item(0).getBoundingClientRect().height;

                    var pr = parent.getBoundingClientRect();
                    var bt = table.getBoundingClientRect();
                    if (-bt.height < bt.y && bt.y  < PageHeaderHeightPx+pr.y)
                        thead.css({
                            'z-index': 100,
                            'transform': 'translateY(' + (-bt.y + pr.y) + 'px)',
                            '-webkit-transform': 'translateY(' + (-bt.y + pr.y) + 'px)'
                        });
                    else
                        thead.css({
                                'transform': 'none',
                                '-webkit-transform': 'none'
                            });
                });
            }
            $('.table-responsive').on('scroll', updateHeaderPosition);
            ";
        }
    }
}

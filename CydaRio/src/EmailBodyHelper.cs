/*
 * Replaces placeholders in an email body template with text or with HTML links. Each
 * EmailPlaceholder names a prefix to search for. ProcessBody handles the placeholders in array
 * order and replaces every occurrence of each, matching case-insensitively in the current culture.
 */
using System;
using System.Security.Cryptography;

namespace CydaRio
{
    public class EmailBodyHelper
    {
        public class EmailPlaceholder
        {
            public enum Types
            {
                Link,
                Text
            }
            /// <summary>
            /// A Link placeholder takes the text after Prefix, up to the next ']', as the visible
            /// link name and uses Text as the href. A Text placeholder replaces just Prefix with
            /// Text.
            /// </summary>
            public Types Type;
            public string Prefix;
            public string Text;

            public EmailPlaceholder(Types type, string prefix, string text)
            {
                Type = type;
                Prefix = prefix;
                Text = text;
            }
        }

        public static string ProcessBody(string s, EmailPlaceholder[] placeholders)
        {
            foreach (var p in placeholders)
            {
                int i = s.IndexOf(p.Prefix, StringComparison.CurrentCultureIgnoreCase);
                while (i >= 0)
                {
                    int j;
                    switch (p.Type)
                    {
                        // Example: Prefix "[Go:" in "see [Go:here] now" gives "see <a href="Text"
                        // target="_blank">here</a> now". If no ']' follows, that occurrence is
                        // left as it is.
                        case EmailPlaceholder.Types.Link:
                            j = s.IndexOf("]", i);
                            if (j > 0)
                            {
                                var linkName = s.Substring(i + p.Prefix.Length, j - (i + p.Prefix.Length));
                                // Text goes into the href, and the link name into the anchor,
                                // without HTML encoding.
                                var link = "<a href=\"" + p.Text + "\" target=\"_blank\">" + linkName + "</a>";
                                s = s.Substring(0, i) + link + s.Substring(j + 1);
                            }
                            break;
                        case EmailPlaceholder.Types.Text:
                            s = s.Substring(0, i) + p.Text + s.Substring(i + p.Prefix.Length);
                            break;
                    }
                    // The search restarts one character after the replacement start (or at the
                    // end of the text), so a Prefix that appears later inside the inserted text is
                    // replaced again.
                    i = s.IndexOf(p.Prefix, Math.Min(i + 1, s.Length), StringComparison.CurrentCultureIgnoreCase);
                }
            }
            return s;
        }
    }
}

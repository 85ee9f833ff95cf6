using System.Net;
using System.Text.RegularExpressions;

namespace SqliteDAO.Utility
{
    public static class FilterHTML
    {
        /// <summary>
        /// The visible text of an HTML note: scripts and styles dropped, line breaks kept, tags
        /// removed and entities decoded.
        /// </summary>
        public static string FilterHTMLText(string html)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }
            string text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|li|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            return WebUtility.HtmlDecode(text).Trim();
        }
    }
}

using System.Text.RegularExpressions;
using System.Web;

namespace TrackIt.Core.Utilities.Common
{
    public static class StringExtensions
    {
        private static readonly Regex Tags = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// The text of an HTML fragment: tags dropped, entities decoded.
        /// </summary>
        public static string StripHtml(this string html)
        {
            return HttpUtility.HtmlDecode(Tags.Replace(html, string.Empty));
        }
    }
}

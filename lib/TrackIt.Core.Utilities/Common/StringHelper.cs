using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TrackIt.Core.Utilities.Common
{
    public static class StringHelper
    {
        /// <summary>
        /// The text as a quoted SQL string literal, with its quotes doubled.
        /// </summary>
        public static string GetSafeString(this string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// The text without the quotes (single or double) around it.
        /// </summary>
        public static string TrimQuote(string value)
        {
            return value != null && value.Length >= 2 && (value[0] == '\'' || value[0] == '"') && value[value.Length - 1] == value[0]
                ? value.Substring(1, value.Length - 2)
                : value;
        }

        /// <summary>
        /// Whether the text has characters the pattern matches.
        /// </summary>
        public static bool HasIllegalCharacters(string value, string pattern)
        {
            return Regex.IsMatch(value ?? string.Empty, pattern);
        }

        /// <summary>
        /// The text with each character the pattern matches replaced by its replacement in the
        /// map, or removed when the map has none.
        /// </summary>
        public static string ReplaceIllegalCharacters(string value, IDictionary<string, string> replacements, string pattern)
        {
            return Regex.Replace(value ?? string.Empty, pattern, match =>
                string.Concat(match.Value.Select(c => replacements.TryGetValue(c.ToString(), out var replacement) ? replacement : string.Empty)));
        }
    }

    /// <summary>
    /// SQL text of the flag values stored in boolean columns.
    /// </summary>
    public static class KeyValues
    {
        public const int TrueValue = 1;
        public const int FalseValue = 0;
    }

    public static class Constants
    {
        /// <summary>
        /// The sequence of the record that holds the defaults every user starts from.
        /// </summary>
        public const int DefaultUserSequence = 1;
    }
}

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

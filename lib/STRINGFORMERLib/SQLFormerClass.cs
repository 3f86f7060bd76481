namespace STRINGFORMERLib
{
    /// <summary>
    /// Forms text for SQL statements.
    /// </summary>
    public class SQLFormerClass
    {
        /// <summary>
        /// The text as a quoted SQL string literal, its quotes doubled: o'neil gives 'o''neil'.
        /// </summary>
        public string QuoteString(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }
    }
}

// Stand-in for the SQL Server built-in functions that the library's SQL calls and SQLite lacks
// (GETUTCDATE, GETDATE, ISNUMERIC, LEN) and for SQL Server's full-text ranking behind
// CONTAINSTABLE; SQL Server can't be had here, so these run as Mono.Data.Sqlite functions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// Registers the T-SQL functions on every SQLite connection opened afterwards.
    /// </summary>
    internal static class TSqlFunctions
    {
        /// <summary>
        /// The function that scores a row's text against a CONTAINSTABLE pattern.
        /// </summary>
        public const string FullTextRank = "TSQL_FULLTEXT_RANK";

        public static void Register()
        {
            SqliteFunction.RegisterFunction(typeof(GetUtcDateFunction));
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
            SqliteFunction.RegisterFunction(typeof(IsNumericFunction));
            SqliteFunction.RegisterFunction(typeof(LenFunction));
            SqliteFunction.RegisterFunction(typeof(FullTextRankFunction));
        }
    }

    /// <summary>
    /// GETUTCDATE(): the current UTC time, as the stand-in stores dates.
    /// </summary>
    [SqliteFunction(Name = "GETUTCDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class GetUtcDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.UtcNow.ToString(SqlServerCommand.DateTimeFormat, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// GETDATE(): the current local time, as the stand-in stores dates.
    /// </summary>
    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    internal sealed class GetDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.Now.ToString(SqlServerCommand.DateTimeFormat, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// ISNUMERIC(x): 1 when x converts to a number (an optional currency sign and sign, digits
    /// with thousands commas, a decimal point, an exponent; as SQL Server, "-", "." and "$" alone
    /// count too), else 0; NULL and blank give 0.
    /// </summary>
    [SqliteFunction(Name = "ISNUMERIC", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class IsNumericFunction : SqliteFunction
    {
        private static readonly Regex Numeric = new Regex(@"^\$?[+-]?\$?(?:(?:\d[\d,]*(?:\.\d*)?|\.\d*)(?:[eE][+-]?\d+)?)?$");

        public override object Invoke(object[] args)
        {
            var value = args[0];
            if (value == null || value is DBNull)
                return 0L;
            if (value is long || value is double)
                return 1L;

            var text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim(' ', '\t', '\r', '\n');
            return text.Length > 0 && Numeric.IsMatch(text) ? 1L : 0L;
        }
    }

    /// <summary>
    /// LEN(x): the number of characters of x without its trailing blanks; NULL gives NULL.
    /// </summary>
    [SqliteFunction(Name = "LEN", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal sealed class LenFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            var value = args[0];
            if (value == null || value is DBNull)
                return null;

            return (long)Convert.ToString(value, CultureInfo.InvariantCulture).TrimEnd(' ').Length;
        }
    }

    /// <summary>
    /// TSQL_FULLTEXT_RANK(pattern, text1, text2, ...): the rank of the texts (together) against a
    /// CONTAINS pattern, 0 when they don't match. Non-text arguments are ignored.
    /// </summary>
    [SqliteFunction(Name = TSqlFunctions.FullTextRank, Arguments = -1, FuncType = FunctionType.Scalar)]
    internal sealed class FullTextRankFunction : SqliteFunction
    {
        private string lastPattern;

        private FullTextQuery lastQuery;

        public override object Invoke(object[] args)
        {
            var pattern = args.Length > 0 ? args[0] as string : null;
            if (pattern == null)
                return 0L;
            if (pattern != this.lastPattern)
            {
                this.lastQuery = FullTextQuery.Parse(pattern);
                this.lastPattern = pattern;
            }

            var words = new List<string>();
            for (var i = 1; i < args.Length; i++)
            {
                var text = args[i] as string;
                if (text != null)
                {
                    words.AddRange(FullTextQuery.Words(text));
                    // A separator that no term holds, so a phrase never spans two columns.
                    words.Add(string.Empty);
                }
            }

            return (long)this.lastQuery.Rank(words);
        }
    }

    /// <summary>
    /// A CONTAINS search condition: terms ("a phrase", word, "prefix*") joined by AND (&amp;),
    /// OR (|) and AND NOT (&amp;!), AND binding tighter than OR; parentheses are read as plain
    /// grouping of the same flat condition. Words match whole words, case-insensitively.
    /// </summary>
    internal sealed class FullTextQuery
    {
        private readonly List<List<Term>> groups = new List<List<Term>>();

        private FullTextQuery()
        {
        }

        /// <summary>
        /// The lower-case words of a text, split at every character that is not a letter or digit.
        /// </summary>
        public static IEnumerable<string> Words(string text)
        {
            var word = new StringBuilder();
            foreach (var c in text)
            {
                if (char.IsLetterOrDigit(c))
                {
                    word.Append(char.ToLowerInvariant(c));
                }
                else if (word.Length > 0)
                {
                    yield return word.ToString();
                    word.Clear();
                }
            }

            if (word.Length > 0)
                yield return word.ToString();
        }

        public static FullTextQuery Parse(string pattern)
        {
            var query = new FullTextQuery();
            var group = new List<Term>();
            query.groups.Add(group);
            var negate = false;
            var i = 0;
            while (i < pattern.Length)
            {
                var c = pattern[i];
                if (c == '"')
                {
                    var end = pattern.IndexOf('"', i + 1);
                    if (end < 0)
                        end = pattern.Length;
                    group.Add(Term.Create(pattern.Substring(i + 1, end - i - 1), negate));
                    negate = false;
                    i = end + 1;
                }
                else if (c == '|')
                {
                    group = new List<Term>();
                    query.groups.Add(group);
                    i++;
                }
                else if (c == '!')
                {
                    negate = true;
                    i++;
                }
                else if (char.IsLetterOrDigit(c) || c == '*')
                {
                    var start = i;
                    while (i < pattern.Length && !char.IsWhiteSpace(pattern[i]) && "\"|&!()".IndexOf(pattern[i]) < 0)
                        i++;
                    var word = pattern.Substring(start, i - start);
                    if (string.Equals(word, "OR", StringComparison.OrdinalIgnoreCase))
                    {
                        group = new List<Term>();
                        query.groups.Add(group);
                    }
                    else if (string.Equals(word, "NOT", StringComparison.OrdinalIgnoreCase))
                    {
                        negate = true;
                    }
                    else if (!string.Equals(word, "AND", StringComparison.OrdinalIgnoreCase))
                    {
                        group.Add(Term.Create(word, negate));
                        negate = false;
                    }
                }
                else
                {
                    // '&', parentheses and blanks.
                    i++;
                }
            }

            return query;
        }

        /// <summary>
        /// For each OR branch whose terms all hold: 100 for each of its terms plus the number of
        /// times they occur (at most 99), added up; 0 when no branch holds.
        /// </summary>
        public int Rank(IList<string> words)
        {
            var rank = 0;
            foreach (var group in this.groups)
            {
                var positive = 0;
                var occurrences = 0;
                var holds = true;
                foreach (var term in group)
                {
                    if (term.Words.Length == 0)
                        continue;

                    var count = term.Count(words);
                    if (term.Negated ? count > 0 : count == 0)
                    {
                        holds = false;
                        break;
                    }

                    if (!term.Negated)
                    {
                        positive++;
                        occurrences += count;
                    }
                }

                if (holds && positive > 0)
                    rank += 100 * positive + Math.Min(occurrences, 99);
            }

            return rank;
        }

        /// <summary>
        /// A word or phrase; a trailing * makes its last word a prefix.
        /// </summary>
        private sealed class Term
        {
            public string[] Words;

            public bool Prefix;

            public bool Negated;

            public static Term Create(string text, bool negated)
            {
                var trimmed = text.Trim();
                return new Term
                {
                    Words = new List<string>(FullTextQuery.Words(trimmed)).ToArray(),
                    Prefix = trimmed.EndsWith("*", StringComparison.Ordinal),
                    Negated = negated
                };
            }

            public int Count(IList<string> text)
            {
                var count = 0;
                for (var i = 0; i + this.Words.Length <= text.Count; i++)
                {
                    var match = true;
                    for (var k = 0; k < this.Words.Length && match; k++)
                    {
                        var last = k == this.Words.Length - 1;
                        match = this.Prefix && last ? text[i + k].StartsWith(this.Words[k], StringComparison.Ordinal) : text[i + k] == this.Words[k];
                    }

                    if (match)
                        count++;
                }

                return count;
            }
        }
    }
}

// Stand-in for SQL Server's T-SQL dialect, the product's database language, which SQLite doesn't
// speak and SQL Server can't be had here: it rewrites the few T-SQL forms the library's SQL uses
// and SQLite lacks, leaving the rest of the text as it is.
using System;
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// Rewrites T-SQL text for SQLite:
    /// <list type="bullet">
    /// <item>the default schema <c>_SMDBA_.X</c>, <c>"_SMDBA_"."X"</c>, <c>[_SMDBA_].[X]</c> becomes <c>X</c>;</item>
    /// <item>another schema's object <c>"G"."X"</c> is the SQLite object named <c>"G.X"</c> (created so by <c>CREATE TABLE|VIEW "G"."X"</c>);</item>
    /// <item><c>SELECT [DISTINCT] TOP n</c> / <c>TOP (n)</c> becomes a LIMIT at the end of that select;</item>
    /// <item><c>CONTAINSTABLE(table, *|column|(columns), 'condition'[, n])</c> becomes a ranked derived table of <c>[KEY]</c> and <c>RANK</c>;</item>
    /// <item>text columns of <c>CREATE TABLE</c> compare case-insensitively, as under SQL Server's default collation.</item>
    /// </list>
    /// SQLite takes "quoted" and [bracketed] names, recursive WITH without RECURSIVE, ROW_NUMBER()
    /// OVER and SUBSTRING as they are.
    /// </summary>
    internal sealed class TSqlRewriter
    {
        private const string DefaultSchema = "_SMDBA_";

        private static readonly HashSet<string> TextTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "CHAR", "VARCHAR", "NCHAR", "NVARCHAR", "TEXT", "NTEXT", "CLOB" };

        private static readonly HashSet<string> TableConstraints = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "CONSTRAINT", "PRIMARY", "UNIQUE", "CHECK", "FOREIGN" };

        private readonly SqliteConnection connection;

        private HashSet<string> schemaObjects;

        public TSqlRewriter(SqliteConnection connection)
        {
            this.connection = connection;
        }

        private enum Kind
        {
            Blank,
            Word,
            Name,
            Text,
            Number,
            Parameter,
            Symbol,
            Raw
        }

        /// <summary>
        /// The text as SQLite takes it.
        /// </summary>
        public string Rewrite(string sql)
        {
            var tokens = Tokenize(sql);
            this.StripDefaultSchema(tokens);
            this.JoinSchemaNames(tokens);
            this.RewriteContainsTable(tokens);
            RewriteTop(tokens);
            AddTextCollation(tokens);

            var text = new StringBuilder(sql.Length + 16);
            foreach (var token in tokens)
                text.Append(token.Text);
            return text.ToString();
        }

        private void StripDefaultSchema(List<Token> tokens)
        {
            for (var i = 0; i < tokens.Count; i++)
            {
                if (!IsName(tokens[i]) || !string.Equals(tokens[i].Value, DefaultSchema, StringComparison.OrdinalIgnoreCase))
                    continue;
                var dot = Next(tokens, i);
                if (!IsSymbol(tokens, dot, ".") || IsSymbol(tokens, Previous(tokens, i), "."))
                    continue;

                tokens.RemoveRange(i, dot - i + 1);
                i--;
            }
        }

        /// <summary>
        /// Makes <c>S.X</c> the object named "S.X" when one exists or the statement creates it.
        /// </summary>
        private void JoinSchemaNames(List<Token> tokens)
        {
            for (var i = 0; i < tokens.Count; i++)
            {
                if (!IsName(tokens[i]) || IsSymbol(tokens, Previous(tokens, i), "."))
                    continue;
                var dot = Next(tokens, i);
                var last = Next(tokens, dot);
                if (!IsSymbol(tokens, dot, ".") || last >= tokens.Count || !IsName(tokens[last]))
                    continue;

                var schema = tokens[i].Value;
                var name = schema + "." + tokens[last].Value;
                if (IsCreated(tokens, i) && !string.Equals(schema, "main", StringComparison.OrdinalIgnoreCase) && !string.Equals(schema, "temp", StringComparison.OrdinalIgnoreCase))
                    this.SchemaObjects.Add(name);
                else if (!this.SchemaObjects.Contains(name))
                    continue;

                tokens.RemoveRange(i, last - i + 1);
                tokens.Insert(i, new Token(Kind.Name, Quote(name), name));
            }
        }

        private HashSet<string> SchemaObjects
        {
            get
            {
                // The names are read from sqlite_master only once and then grow only by the CREATE
                // statements this rewriter sees, so an object named S.X that other SQL creates
                // later is not joined, and its S.X stays as written, which SQLite reads as table X
                // of an attached database S.
                if (this.schemaObjects == null)
                {
                    this.schemaObjects = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    using (var command = this.connection.CreateCommand())
                    {
                        command.CommandText = "SELECT name FROM sqlite_master WHERE name LIKE '%.%'";
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                                this.schemaObjects.Add(reader.GetString(0));
                        }
                    }
                }

                return this.schemaObjects;
            }
        }

        /// <summary>
        /// Whether the name at <paramref name="index"/> follows CREATE [TEMP] TABLE|VIEW [IF NOT EXISTS].
        /// </summary>
        private static bool IsCreated(List<Token> tokens, int index)
        {
            var p = Previous(tokens, index);
            if (IsWord(tokens, p, "EXISTS"))
                p = Previous(tokens, Previous(tokens, Previous(tokens, p)));
            if (!IsWord(tokens, p, "TABLE") && !IsWord(tokens, p, "VIEW"))
                return false;

            p = Previous(tokens, p);
            if (IsWord(tokens, p, "TEMP") || IsWord(tokens, p, "TEMPORARY"))
                p = Previous(tokens, p);
            return IsWord(tokens, p, "CREATE");
        }

        /// <summary>
        /// CONTAINSTABLE(table, *, 'condition', n) AS K ON T.[id] = K.[KEY] becomes
        /// (SELECT "KEY", "RANK" ... WHERE "RANK" &gt; 0 ORDER BY "RANK" DESC LIMIT n) AS K ON ...:
        /// the key is the column the ON clause compares with K.[KEY] (else the primary key, else
        /// the first column); the texts ranked are the columns named, or for * the table's text
        /// columns.
        /// </summary>
        private void RewriteContainsTable(List<Token> tokens)
        {
            for (var i = 0; i < tokens.Count; i++)
            {
                if (!IsWord(tokens, i, "CONTAINSTABLE"))
                    continue;
                var open = Next(tokens, i);
                if (!IsSymbol(tokens, open, "("))
                    continue;
                var close = Matching(tokens, open);
                if (close < 0)
                    continue;

                var arguments = Arguments(tokens, open, close);
                // Malformed calls, and below an empty condition or an unknown table, throw
                // SqliteException, where SQL Server raises SqlException.
                if (arguments.Count < 3 || arguments[0].Count == 0 || arguments[2].Count != 1 || tokens[arguments[2][0]].Kind != Kind.Text)
                    throw new SqliteException("CONTAINSTABLE takes a table, columns, a quoted search condition and an optional row count.");

                var table = tokens[arguments[0][arguments[0].Count - 1]].Value;
                var pattern = tokens[arguments[2][0]];
                if (pattern.Value.Trim().Length == 0)
                    throw new SqliteException("Null or empty full-text predicate.");

                var columns = this.Columns(table);
                if (columns.Count == 0)
                    throw new SqliteException("Invalid object name '" + table + "'.");

                var after = Next(tokens, close);
                if (IsWord(tokens, after, "AS"))
                    after = Next(tokens, after);
                // SQL Server keys CONTAINSTABLE by the unique key of the table's full-text index,
                // whereas here the key is taken from the next 16 significant tokens of the ON
                // clause, else the primary key, else the first column.
                var key = after < tokens.Count && IsName(tokens[after]) ? KeyColumn(tokens, after, tokens[after].Value) : null;
                if (key == null)
                {
                    var primary = columns.Find(column => column.Primary);
                    key = (primary ?? columns[0]).Name;
                }

                var texts = new List<string>();
                foreach (var index in arguments[1])
                {
                    if (IsName(tokens[index]))
                        texts.Add(tokens[index].Value);
                }

                // For * every text-typed column but the key is ranked, whereas SQL Server searches
                // only the columns in the table's full-text index.
                if (texts.Count == 0)
                {
                    foreach (var column in columns)
                    {
                        if (!string.Equals(column.Name, key, StringComparison.OrdinalIgnoreCase) && IsTextType(column.Type))
                            texts.Add(column.Name);
                    }
                }

                var rank = new StringBuilder();
                rank.Append(TSqlFunctions.FullTextRank).Append('(').Append(pattern.Text);
                foreach (var text in texts)
                    rank.Append(", ").Append(Quote(text));
                rank.Append(')');

                // A LANGUAGE option is not recognised: with it the row count is no longer the lone
                // token of the fourth argument, so no LIMIT is added and every matching row comes
                // back.
                var derived = "(SELECT * FROM (SELECT " + Quote(key) + " AS \"KEY\", " + (texts.Count == 0 ? "0" : rank.ToString()) + " AS \"RANK\" FROM " + Quote(table) + ") WHERE \"RANK\" > 0 ORDER BY \"RANK\" DESC" + (arguments.Count > 3 && arguments[3].Count == 1 ? " LIMIT " + tokens[arguments[3][0]].Text : string.Empty) + ")";
                tokens.RemoveRange(i, close - i + 1);
                tokens.Insert(i, new Token(Kind.Raw, derived, derived));
            }
        }

        /// <summary>
        /// The column compared with alias.[KEY] in the ON clause after the alias, or null.
        /// </summary>
        private static string KeyColumn(List<Token> tokens, int aliasIndex, string alias)
        {
            var significant = new List<int>();
            for (var i = Next(tokens, aliasIndex); i < tokens.Count && significant.Count < 16; i = Next(tokens, i))
                significant.Add(i);

            Func<int, Token> at = n => n >= 0 && n < significant.Count ? tokens[significant[n]] : null;
            Func<int, string, bool> symbol = (n, text) => at(n) != null && at(n).Kind == Kind.Symbol && at(n).Text == text;
            Func<int, bool> name = n => at(n) != null && IsName(at(n));
            for (var p = 0; p + 2 < significant.Count; p++)
            {
                if (!name(p) || !string.Equals(at(p).Value, alias, StringComparison.OrdinalIgnoreCase) || !symbol(p + 1, ".") || !name(p + 2) || !string.Equals(at(p + 2).Value, "KEY", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (symbol(p + 3, "=") && name(p + 4))
                    return symbol(p + 5, ".") && name(p + 6) ? at(p + 6).Value : at(p + 4).Value;
                if (symbol(p - 1, "=") && name(p - 2))
                    return at(p - 2).Value;
            }

            return null;
        }

        private List<Column> Columns(string table)
        {
            var columns = new List<Column>();
            using (var command = this.connection.CreateCommand())
            {
                command.CommandText = "PRAGMA table_info(" + Quote(table) + ")";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columns.Add(new Column
                        {
                            Name = Convert.ToString(reader["name"]),
                            Type = Convert.ToString(reader["type"]),
                            Primary = Convert.ToInt64(reader["pk"]) > 0
                        });
                    }
                }
            }

            return columns;
        }

        private static bool IsTextType(string type)
        {
            var upper = (type ?? string.Empty).ToUpperInvariant();
            return upper.Length == 0 || upper.Contains("CHAR") || upper.Contains("TEXT") || upper.Contains("CLOB");
        }

        /// <summary>
        /// SELECT [DISTINCT|ALL] TOP n ... becomes SELECT [DISTINCT|ALL] ... LIMIT n, the LIMIT
        /// closing that select (at its closing parenthesis, its semicolon or the end).
        /// </summary>
        private static void RewriteTop(List<Token> tokens)
        {
            for (var i = 0; i < tokens.Count; i++)
            {
                if (!IsWord(tokens, i, "SELECT"))
                    continue;
                var top = Next(tokens, i);
                if (IsWord(tokens, top, "DISTINCT") || IsWord(tokens, top, "ALL"))
                    top = Next(tokens, top);
                // Only SELECT TOP is rewritten: TOP in INSERT, UPDATE or DELETE, and a TOP whose
                // count is neither a lone number nor a parameter, stay in the text as written.
                // After TOP n PERCENT or TOP n WITH TIES, only TOP n is removed and the rest
                // stays.
                if (!IsWord(tokens, top, "TOP"))
                    continue;

                var value = Next(tokens, top);
                var last = value;
                if (IsSymbol(tokens, value, "("))
                {
                    value = Next(tokens, value);
                    last = Next(tokens, value);
                    if (!IsSymbol(tokens, last, ")"))
                        continue;
                }

                if (value >= tokens.Count || (tokens[value].Kind != Kind.Number && tokens[value].Kind != Kind.Parameter))
                    continue;

                var count = tokens[value].Text;
                tokens.RemoveRange(top, last - top + 1);
                var depth = 0;
                var end = i + 1;
                for (; end < tokens.Count; end++)
                {
                    if (IsSymbol(tokens, end, "("))
                        depth++;
                    else if (IsSymbol(tokens, end, ")") && depth-- == 0)
                        break;
                    else if (IsSymbol(tokens, end, ";") && depth == 0)
                        break;
                }

                // Before blanks and comments that end the select, so a closing comment can't hide it.
                while (end - 1 > i && tokens[end - 1].Kind == Kind.Blank)
                    end--;
                var limit = " LIMIT " + count;
                tokens.Insert(end, new Token(Kind.Raw, limit, limit));
            }
        }

        /// <summary>
        /// Gives each CHAR/VARCHAR/NCHAR/NVARCHAR/TEXT/NTEXT/CLOB column of CREATE TABLE that names no
        /// collation COLLATE NOCASE, as SQL Server's default collation ignores case.
        /// </summary>
        private static void AddTextCollation(List<Token> tokens)
        {
            for (var i = 0; i < tokens.Count; i++)
            {
                if (!IsWord(tokens, i, "CREATE"))
                    continue;
                var p = Next(tokens, i);
                if (IsWord(tokens, p, "TEMP") || IsWord(tokens, p, "TEMPORARY"))
                    p = Next(tokens, p);
                // Only CREATE TABLE is covered: a text column added by ALTER TABLE gets no NOCASE
                // and compares case-sensitively, and CREATE TABLE ... AS SELECT is skipped.
                if (!IsWord(tokens, p, "TABLE"))
                    continue;

                var open = p;
                while (open < tokens.Count && !IsSymbol(tokens, open, "(") && !IsSymbol(tokens, open, ";") && !IsWord(tokens, open, "AS"))
                    open = Next(tokens, open);
                if (!IsSymbol(tokens, open, "("))
                    continue;
                var close = Matching(tokens, open);
                if (close < 0)
                    continue;

                var definitionStart = true;
                for (var k = Next(tokens, open); k < close; k = Next(tokens, k))
                {
                    if (IsSymbol(tokens, k, "("))
                    {
                        k = Matching(tokens, k);
                        if (k < 0)
                            break;
                        continue;
                    }

                    if (IsSymbol(tokens, k, ","))
                    {
                        definitionStart = true;
                        continue;
                    }

                    if (!definitionStart)
                        continue;
                    definitionStart = false;
                    if (tokens[k].Kind == Kind.Word && TableConstraints.Contains(tokens[k].Value))
                        continue;

                    var type = Next(tokens, k);
                    if (type >= close || tokens[type].Kind != Kind.Word || !TextTypes.Contains(tokens[type].Value))
                        continue;
                    var typeEnd = type;
                    var size = Next(tokens, type);
                    if (IsSymbol(tokens, size, "("))
                        typeEnd = Matching(tokens, size);
                    if (typeEnd < 0)
                        break;

                    k = typeEnd;
                    if (NamesCollation(tokens, typeEnd, close))
                        continue;

                    // SQLite's NOCASE folds only ASCII letters, so accented and other non-ASCII
                    // letters still compare by case here, unlike under a case-insensitive SQL
                    // Server collation.
                    tokens.Insert(typeEnd + 1, new Token(Kind.Raw, " COLLATE NOCASE", " COLLATE NOCASE"));
                    close++;
                }
            }
        }

        /// <summary>
        /// Whether the column definition going on after <paramref name="from"/> names a collation.
        /// </summary>
        private static bool NamesCollation(List<Token> tokens, int from, int close)
        {
            for (var k = Next(tokens, from); k < close; k = Next(tokens, k))
            {
                if (IsSymbol(tokens, k, "("))
                    k = Matching(tokens, k);
                if (k < 0 || IsSymbol(tokens, k, ","))
                    return false;
                if (IsWord(tokens, k, "COLLATE"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The significant token indexes of each comma-separated argument between the parentheses.
        /// </summary>
        private static List<List<int>> Arguments(List<Token> tokens, int open, int close)
        {
            var arguments = new List<List<int>> { new List<int>() };
            var depth = 0;
            for (var k = Next(tokens, open); k < close; k = Next(tokens, k))
            {
                if (IsSymbol(tokens, k, "("))
                    depth++;
                else if (IsSymbol(tokens, k, ")"))
                    depth--;
                else if (depth == 0 && IsSymbol(tokens, k, ","))
                {
                    arguments.Add(new List<int>());
                    continue;
                }

                arguments[arguments.Count - 1].Add(k);
            }

            return arguments;
        }

        private static int Matching(List<Token> tokens, int open)
        {
            var depth = 0;
            for (var k = open; k < tokens.Count; k++)
            {
                if (IsSymbol(tokens, k, "("))
                    depth++;
                else if (IsSymbol(tokens, k, ")") && --depth == 0)
                    return k;
            }

            return -1;
        }

        private static int Next(List<Token> tokens, int index)
        {
            var k = index + 1;
            while (k < tokens.Count && tokens[k].Kind == Kind.Blank)
                k++;
            return k;
        }

        private static int Previous(List<Token> tokens, int index)
        {
            var k = index - 1;
            while (k >= 0 && tokens[k].Kind == Kind.Blank)
                k--;
            return k;
        }

        private static bool IsName(Token token)
        {
            return token.Kind == Kind.Word || token.Kind == Kind.Name;
        }

        private static bool IsWord(List<Token> tokens, int index, string word)
        {
            return index >= 0 && index < tokens.Count && tokens[index].Kind == Kind.Word && string.Equals(tokens[index].Value, word, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSymbol(List<Token> tokens, int index, string symbol)
        {
            return index >= 0 && index < tokens.Count && tokens[index].Kind == Kind.Symbol && tokens[index].Text == symbol;
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Splits the text into blanks and comments, words, quoted names ("x", [x]), string
        /// literals, numbers, parameters (@x, :x, $x) and single-character symbols.
        /// </summary>
        private static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            var i = 0;
            while (i < sql.Length)
            {
                var c = sql[i];
                var next = i + 1 < sql.Length ? sql[i + 1] : '\0';
                var start = i;
                Kind kind;
                string value = null;
                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i]))
                        i++;
                    kind = Kind.Blank;
                }
                else if (c == '-' && next == '-')
                {
                    i = sql.IndexOf('\n', i);
                    i = i < 0 ? sql.Length : i;
                    kind = Kind.Blank;
                }
                else if (c == '/' && next == '*')
                {
                    i = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = i < 0 ? sql.Length : i + 2;
                    kind = Kind.Blank;
                }
                else if (c == '\'' || c == '"' || c == '[')
                {
                    var closing = c == '[' ? ']' : c;
                    var inner = new StringBuilder();
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == closing && i + 1 < sql.Length && sql[i + 1] == closing)
                        {
                            inner.Append(closing);
                            i += 2;
                        }
                        else if (sql[i] == closing)
                        {
                            i++;
                            break;
                        }
                        else
                        {
                            inner.Append(sql[i++]);
                        }
                    }

                    kind = c == '\'' ? Kind.Text : Kind.Name;
                    value = inner.ToString();
                }
                else if (char.IsLetter(c) || c == '_' || c == '#')
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '#'))
                        i++;
                    kind = Kind.Word;
                }
                else if (char.IsDigit(c))
                {
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.'))
                        i++;
                    kind = Kind.Number;
                }
                else if ((c == '@' || c == ':' || c == '$') && (char.IsLetterOrDigit(next) || next == '_'))
                {
                    i++;
                    while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_'))
                        i++;
                    kind = Kind.Parameter;
                }
                else
                {
                    i++;
                    kind = Kind.Symbol;
                }

                var text = sql.Substring(start, i - start);
                tokens.Add(new Token(kind, text, value ?? text));
            }

            return tokens;
        }

        private sealed class Token
        {
            public Token(Kind kind, string text, string value)
            {
                this.Kind = kind;
                this.Text = text;
                this.Value = value;
            }

            public Kind Kind { get; }

            /// <summary>
            /// The text as written.
            /// </summary>
            public string Text { get; }

            /// <summary>
            /// A name without its quotes, a string literal's content, else the text.
            /// </summary>
            public string Value { get; }
        }

        private sealed class Column
        {
            public string Name;

            public string Type;

            public bool Primary;
        }
    }
}

using System;
using System.Collections.Concurrent;

namespace SDE.Data
{
    /// <summary>
    /// Data source names (DSN) as a machine registers them: each names the server (data source)
    /// and catalog of a database. Libraries that are given only a DSN and an account reach the
    /// database through them.
    /// </summary>
    public static class DataSourceNames
    {
        private static readonly ConcurrentDictionary<string, Tuple<string, string>> Names =
            new ConcurrentDictionary<string, Tuple<string, string>>(StringComparer.OrdinalIgnoreCase);

        public static void Register(string dsn, string dataSource, string catalog)
        {
            Names[dsn ?? string.Empty] = Tuple.Create(dataSource, catalog);
        }

        /// <summary>
        /// The connection string of the database the DSN names, for the account given.
        /// </summary>
        public static string GetConnectionString(string dsn, string user, string password)
        {
            if (!Names.TryGetValue(dsn ?? string.Empty, out var source))
                throw new ArgumentException("Unknown data source name: " + dsn, nameof(dsn));
            return DBManager.BuildConnectionString(source.Item1, source.Item2, user, password);
        }
    }
}

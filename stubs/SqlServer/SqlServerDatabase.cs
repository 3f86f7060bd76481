// Stand-in for creating a SQL Server database (the product's database, which can't be had here)
// from a T-SQL script: a fresh SQLite file, with the script run through the stand-in's rewriting.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// Makes and fills database files for the SQL Server stand-in.
    /// </summary>
    public static class SqlServerDatabase
    {
        /// <summary>
        /// Creates a fresh database file at <paramref name="path"/> (replacing one there) and runs
        /// <paramref name="scriptText"/> on it.
        /// </summary>
        public static void Create(string path, string scriptText)
        {
            foreach (var file in new[] { path, path + "-wal", path + "-shm", path + "-journal" })
            {
                if (File.Exists(file))
                    File.Delete(file);
            }

            SqlServerConnection.OpenFile(path, false).Dispose();

            Run(path, scriptText);
        }

        /// <summary>
        /// Runs a script on an existing database file, in one transaction: statements separated by
        /// semicolons, batches by lines holding only GO.
        /// </summary>
        public static void Run(string path, string scriptText)
        {
            using (var connection = new SqlServerConnection(ConnectionString(path)))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    foreach (var batch in Batches(scriptText ?? string.Empty))
                    {
                        using (var command = connection.CreateCommand())
                        {
                            command.Transaction = transaction;
                            command.CommandText = batch;
                            command.ExecuteNonQuery();
                        }
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// A SQL Server style connection string for the file.
        /// </summary>
        public static string ConnectionString(string path, string catalog = "TRACKIT")
        {
            var builder = new SqlConnectionStringBuilder();
            builder.DataSource = path;
            builder.InitialCatalog = catalog;
            return builder.ConnectionString;
        }

        private static IEnumerable<string> Batches(string scriptText)
        {
            var batch = new StringBuilder();
            foreach (var line in scriptText.Replace("\r\n", "\n").Split('\n'))
            {
                if (string.Equals(line.Trim(), "GO", StringComparison.OrdinalIgnoreCase))
                {
                    if (batch.ToString().Trim().Length > 0)
                        yield return batch.ToString();
                    batch.Clear();
                }
                else
                {
                    batch.Append(line).Append('\n');
                }
            }

            if (batch.ToString().Trim().Length > 0)
                yield return batch.ToString();
        }
    }
}

using System;
using System.IO;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Stubs.SqlServer;

namespace TrackIt.Core.BLL.Tests
{
    /// <summary>
    /// A fresh database built from db/schema.sql through the SQL Server stand-in, under a data
    /// source name of its own, deleted when disposed.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public const string Provider = "TrackIt.Stubs.SqlServer.SqlServerClientFactory, TrackIt.Stubs";

        public TestDatabase(string extraSql = null)
        {
            this.Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "trackit-" + Guid.NewGuid().ToString("N") + ".db");
            var schema = File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", "schema.sql"));
            SqlServerDatabase.Create(this.Path, schema + Environment.NewLine + (extraSql ?? ""));
            this.Connection = new MerlinConnection { DSN = System.IO.Path.GetFileNameWithoutExtension(this.Path), DataSource = this.Path, Catalog = "TRACKIT", SysUsername = "sa", SysPassword = "sa", Provider = Provider };
        }

        public string Path { get; }

        public MerlinConnection Connection { get; }

        /// <summary>
        /// A context for the user, as a caller creates it after login.
        /// </summary>
        public ApplicationContext Login(string user = "ADMIN", int? group = null)
        {
            return new ApplicationContext(this.Connection, user, group);
        }

        /// <summary>
        /// Runs SQL directly against the database.
        /// </summary>
        public void Execute(string sql)
        {
            using (var db = new SDE.Data.DBManager(this.Connection.ConnectionString))
                db.ExecuteNonQuery(sql);
        }

        public object Scalar(string sql)
        {
            using (var db = new SDE.Data.DBManager(this.Connection.ConnectionString))
                return db.ExecuteScalar(sql);
        }

        public void Dispose()
        {
            File.Delete(this.Path);
        }
    }
}

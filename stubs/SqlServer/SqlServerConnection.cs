// Stand-in for SQL Server's connection (System.Data.SqlClient.SqlConnection), the product's
// database, which can't be had here: a connection to a SQLite file through Mono.Data.Sqlite,
// with the T-SQL functions the library's SQL calls registered on it.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Mono.Data.Sqlite;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// A connection of the SQL Server stand-in. The connection string is SQL Server style, e.g.
    /// "Data Source=/path/file.db;Initial Catalog=TRACKIT;User ID=sa;Password=x": the data source
    /// is the path of an existing SQLite file (made by <see cref="SqlServerDatabase.Create"/>); the
    /// rest is ignored.
    /// </summary>
    public sealed class SqlServerConnection : DbConnection
    {
        private string connectionString = string.Empty;

        private SqliteConnection inner;

        static SqlServerConnection()
        {
            TSqlFunctions.Register();
        }

        public SqlServerConnection()
        {
        }

        public SqlServerConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get
            {
                return this.connectionString;
            }
            set
            {
                if (this.State != ConnectionState.Closed)
                    throw new InvalidOperationException("The connection string can't be changed while the connection is open.");

                this.connectionString = value ?? string.Empty;
            }
        }

        /// <summary>
        /// The catalog named by the connection string.
        /// </summary>
        public override string Database
        {
            get { return new SqlConnectionStringBuilder(this.connectionString).InitialCatalog; }
        }

        /// <summary>
        /// The path of the SQLite file.
        /// </summary>
        public override string DataSource
        {
            get { return new SqlConnectionStringBuilder(this.connectionString).DataSource; }
        }

        public override string ServerVersion
        {
            get { return this.inner == null ? string.Empty : "SQLite " + this.inner.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return this.inner == null ? ConnectionState.Closed : this.inner.State; }
        }

        /// <summary>
        /// The open SQLite connection underneath.
        /// </summary>
        internal SqliteConnection Inner
        {
            get { return this.inner; }
        }

        /// <summary>
        /// Opens the file named by "Data Source"; a missing file fails as a missing database does.
        /// </summary>
        public override void Open()
        {
            if (this.State != ConnectionState.Closed)
                throw new InvalidOperationException("The connection is already open.");

            var path = this.DataSource;
            if (string.IsNullOrEmpty(path))
                throw new InvalidOperationException("The connection string names no Data Source.");

            this.inner = OpenFile(path, true);
        }

        public override void Close()
        {
            if (this.inner == null)
                return;

            this.inner.Dispose();
            this.inner = null;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("The SQL Server stand-in holds one database per file.");
        }

        /// <summary>
        /// Begins a transaction that takes the write lock at once, so two connections can't
        /// deadlock by both upgrading a read lock.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            if (this.inner == null)
                throw new InvalidOperationException("The connection is not open.");

            return new SqlServerTransaction(this, this.inner.BeginTransaction(IsolationLevel.Serializable), isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerCommand { Connection = this };
        }

        protected override DbProviderFactory DbProviderFactory
        {
            get { return SqlServerClientFactory.Instance; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.Close();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Opens a SQLite connection to the file, creating it when <paramref name="mustExist"/> is
        /// false. Write-ahead logging lets readers and one writer on other connections go on
        /// without blocking each other.
        /// </summary>
        internal static SqliteConnection OpenFile(string path, bool mustExist)
        {
            var builder = new DbConnectionStringBuilder();
            builder["Data Source"] = path;
            builder["Version"] = 3;
            builder["FailIfMissing"] = mustExist;
            builder["Journal Mode"] = "WAL";
            var connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }
    }

    /// <summary>
    /// A transaction of the SQL Server stand-in.
    /// </summary>
    public sealed class SqlServerTransaction : DbTransaction
    {
        private readonly SqlServerConnection connection;

        private readonly IsolationLevel isolationLevel;

        internal SqlServerTransaction(SqlServerConnection connection, SqliteTransaction inner, IsolationLevel isolationLevel)
        {
            this.connection = connection;
            this.Inner = inner;
            this.isolationLevel = isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel;
        }

        /// <summary>
        /// The SQLite transaction underneath.
        /// </summary>
        internal SqliteTransaction Inner { get; }

        public override IsolationLevel IsolationLevel
        {
            get { return this.isolationLevel; }
        }

        protected override DbConnection DbConnection
        {
            get { return this.connection; }
        }

        public override void Commit()
        {
            this.Inner.Commit();
        }

        public override void Rollback()
        {
            this.Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                this.Inner.Dispose();

            base.Dispose(disposing);
        }
    }
}

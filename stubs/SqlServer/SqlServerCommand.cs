// Stand-in for SQL Server's command (System.Data.SqlClient.SqlCommand), the product's database,
// which can't be had here: the T-SQL text is rewritten for SQLite (TSqlRewriter) and run through
// Mono.Data.Sqlite, with values stored as SQL Server's would compare (dates as fixed text, flags
// as 0/1).
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// A command of the SQL Server stand-in. Parameters are <see cref="SqliteParameter"/>s named
    /// as in the text ("@NAME"); a DateTime value is stored as "yyyy-MM-dd HH:mm:ss.fff" text and a
    /// bool as 1 or 0.
    /// </summary>
    public sealed class SqlServerCommand : DbCommand
    {
        /// <summary>
        /// The text form of every date the stand-in writes.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";

        private readonly SqliteCommand parameterHolder = new SqliteCommand();

        private SqliteCommand running;

        private SqlServerConnection connection;

        private SqlServerTransaction transaction;

        public SqlServerCommand()
        {
            this.CommandTimeout = 30;
            this.CommandType = CommandType.Text;
            this.UpdatedRowSource = UpdateRowSource.None;
        }

        public override string CommandText { get; set; }

        public override int CommandTimeout { get; set; }

        public override CommandType CommandType { get; set; }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return this.connection; }
            set { this.connection = (SqlServerConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return this.parameterHolder.Parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return this.transaction; }
            set { this.transaction = (SqlServerTransaction)value; }
        }

        public override void Prepare()
        {
        }

        public override void Cancel()
        {
            this.running?.Cancel();
        }

        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

        public override int ExecuteNonQuery()
        {
            return this.Build().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (var reader = this.ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlServerDataReader(this.Build().ExecuteReader(behavior));
        }

        /// <summary>
        /// The value as the stand-in stores it. As SQL Server's provider, it takes no array but
        /// byte[]: a list for IN (...) must be written out as one parameter per value.
        /// </summary>
        public static object ToStored(object value)
        {
            if (value == null || value == DBNull.Value)
                return DBNull.Value;
            if (value is DateTime)
                return ((DateTime)value).ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            if (value is DateTimeOffset)
                return ((DateTimeOffset)value).DateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is Enum)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if (value is char)
                return value.ToString();
            if (value is Array && !(value is byte[]))
                throw new ArgumentException("No mapping exists from object type " + value.GetType().FullName + " to a known managed provider native type.");

            return value;
        }

        /// <summary>
        /// A SQLite command with the rewritten text and the stored parameter values.
        /// </summary>
        private SqliteCommand Build()
        {
            if (this.connection == null || this.connection.Inner == null || this.connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command's connection is not open.");
            if (this.CommandType != CommandType.Text)
                throw new NotSupportedException("The SQL Server stand-in runs text commands only.");

            var command = this.connection.Inner.CreateCommand();
            command.CommandText = new TSqlRewriter(this.connection.Inner).Rewrite(this.CommandText ?? string.Empty);
            command.CommandTimeout = this.CommandTimeout;
            if (this.transaction != null)
                command.Transaction = this.transaction.Inner;
            foreach (SqliteParameter parameter in this.parameterHolder.Parameters)
                command.Parameters.Add(new SqliteParameter(parameter.ParameterName, ToStored(parameter.Value)));

            this.running?.Dispose();
            this.running = command;
            return command;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.running?.Dispose();
                this.running = null;
                this.parameterHolder.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

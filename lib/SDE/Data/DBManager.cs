using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace SDE.Data
{
    /// <summary>
    /// The database servers the product runs on.
    /// </summary>
    public enum SDEDBType
    {
        SQLServer = 1
    }

    /// <summary>
    /// Opens database connections through the ADO.NET provider named by <see cref="ProviderName"/>
    /// and runs commands whose parameters are written as ?NAME markers.
    /// </summary>
    public class DBManager : IDisposable
    {
        private static readonly Regex ParameterMarker = new Regex(@"\?(\w+)");

        /// <summary>
        /// The ADO.NET provider: an invariant name ("System.Data.SqlClient", the product's database)
        /// or the assembly-qualified name of a DbProviderFactory with a static Instance field.
        /// </summary>
        public static string ProviderName { get; set; } = "System.Data.SqlClient";

        private readonly string connectionString;

        public DBManager(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// The connection, created on first use.
        /// </summary>
        public IDbConnection dbConnection { get; private set; }

        /// <summary>
        /// The provider factory that <see cref="ProviderName"/> names.
        /// </summary>
        public static DbProviderFactory GetFactory()
        {
            var type = Type.GetType(ProviderName, false);
            if (type == null)
                return DbProviderFactories.GetFactory(ProviderName);

            return (DbProviderFactory)type.GetField("Instance").GetValue(null);
        }

        /// <summary>
        /// Builds a connection string for the server, database and account given.
        /// </summary>
        public static string BuildConnectionString(string dataSource, string catalog, string user, string password)
        {
            var builder = GetFactory().CreateConnectionStringBuilder() ?? new DbConnectionStringBuilder();
            builder["Data Source"] = dataSource;
            builder["Initial Catalog"] = catalog;
            builder["User ID"] = user;
            builder["Password"] = password;
            return builder.ConnectionString;
        }

        /// <summary>
        /// Creates a closed connection to the database.
        /// </summary>
        public static IDbConnection CreateConnection(SDEDBType dbType, string dsn, string dataSource, string catalog, string user, string password)
        {
            return CreateConnection(BuildConnectionString(dataSource, catalog, user, password));
        }

        /// <summary>
        /// Creates a closed connection from a connection string.
        /// </summary>
        public static IDbConnection CreateConnection(string connectionString)
        {
            var connection = GetFactory().CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        /// <summary>
        /// Opens the connection if it is not open yet.
        /// </summary>
        public void OpenConnection()
        {
            if (this.dbConnection == null)
                this.dbConnection = CreateConnection(this.connectionString);

            if (this.dbConnection.State != ConnectionState.Open)
                this.dbConnection.Open();
        }

        public void CloseConnection()
        {
            if (this.dbConnection != null && this.dbConnection.State != ConnectionState.Closed)
                this.dbConnection.Close();
        }

        /// <summary>
        /// Creates a command on the opened connection; ?NAME markers become parameter names.
        /// </summary>
        public IDbCommand CreateDBCommand(string sql)
        {
            this.OpenConnection();
            var command = this.dbConnection.CreateCommand();
            command.CommandText = ParameterMarker.Replace(sql, "@$1");
            return command;
        }

        /// <summary>
        /// Adds the value of a ?NAME marker to the command.
        /// </summary>
        public IDbDataParameter CreateDBParameter(IDbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@" + name.TrimStart('?', '@');
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Runs a statement whose ?NAME markers take the values given.
        /// </summary>
        public int ExecuteNonQuery(string sql, IDictionary<string, object> parameters = null)
        {
            using (var command = this.CreateDBCommand(sql))
            {
                this.AddParameters(command, parameters);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row, or null.
        /// </summary>
        public object ExecuteScalar(string sql, IDictionary<string, object> parameters = null)
        {
            using (var command = this.CreateDBCommand(sql))
            {
                this.AddParameters(command, parameters);
                var value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        public IDataReader ExecuteReader(string sql, IDictionary<string, object> parameters = null)
        {
            var command = this.CreateDBCommand(sql);
            this.AddParameters(command, parameters);
            return command.ExecuteReader();
        }

        private void AddParameters(IDbCommand command, IDictionary<string, object> parameters)
        {
            if (parameters == null)
                return;

            foreach (var parameter in parameters)
                this.CreateDBParameter(command, parameter.Key, parameter.Value);
        }

        public void Dispose()
        {
            this.CloseConnection();
            this.dbConnection?.Dispose();
            this.dbConnection = null;
        }
    }
}

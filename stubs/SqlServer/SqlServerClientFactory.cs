// Stand-in for SQL Server's ADO.NET provider (System.Data.SqlClient), the product's database,
// which can't be had here: a DbProviderFactory whose connections run over a SQLite file through
// Mono.Data.Sqlite. The data layer finds it by its assembly-qualified name and reads Instance.
using System.Data.Common;
using System.Data.SqlClient;
using Mono.Data.Sqlite;

namespace TrackIt.Stubs.SqlServer
{
    /// <summary>
    /// The provider factory of the SQL Server stand-in. Connection strings are SQL Server style:
    /// "Data Source" is the path of the SQLite file; "Initial Catalog", "User ID" and "Password"
    /// are taken and ignored.
    /// </summary>
    public sealed class SqlServerClientFactory : DbProviderFactory
    {
        /// <summary>
        /// The one factory, read by reflection by the data layer.
        /// </summary>
        public static readonly SqlServerClientFactory Instance = new SqlServerClientFactory();

        private SqlServerClientFactory()
        {
        }

        public override DbConnection CreateConnection()
        {
            return new SqlServerConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new SqlServerCommand();
        }

        /// <summary>
        /// A parameter named as in the SQL text, e.g. "@NAME".
        /// </summary>
        public override DbParameter CreateParameter()
        {
            return new SqliteParameter();
        }

        public override DbDataAdapter CreateDataAdapter()
        {
            return new SqlServerDataAdapter();
        }

        /// <summary>
        /// SQL Server's own builder, so keywords are checked and named as SQL Server names them.
        /// </summary>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new SqlConnectionStringBuilder();
        }
    }

    /// <summary>
    /// Fills data sets through the stand-in's commands.
    /// </summary>
    internal sealed class SqlServerDataAdapter : DbDataAdapter
    {
    }
}

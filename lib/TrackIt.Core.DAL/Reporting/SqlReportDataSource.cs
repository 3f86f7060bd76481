using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DevExpress.DataAccess.Sql;
using NAMMETADATALib;
using TrackIt.Core.BLL.Reporting;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.DAL.Reporting
{
    /// <summary>
    /// A setting of a SQL report data source: a module and the table ("schema.table") that holds
    /// its records.
    /// </summary>
    public class TableMapping
    {
        [XmlAttribute]
        public int ModuleSequence { get; set; }

        [XmlAttribute]
        public string TableName { get; set; }
    }

    /// <summary>
    /// A report data source over the product's database: one select query per mapped module
    /// table. A data source loaded back from a layout has only its name and queries; what else it
    /// needs comes from the application context the host registers with
    /// <see cref="InitializeInstance"/>.
    /// </summary>
    public class SqlReportDataSource : SqlDataSource
    {
        private const string SequenceColumn = "SEQUENCE";

        private static ApplicationContextAccessor applicationContextAccessor;

        /// <summary>
        /// Registers where data sources find the current application context.
        /// </summary>
        public static void InitializeInstance(ApplicationContextAccessor accessor)
        {
            applicationContextAccessor = accessor;
        }

        /// <summary>
        /// The connection string to the product's database, set from the current context.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// The module table of each query, found from the tables the queries select from.
        /// </summary>
        public IEnumerable<TableMapping> Mappings
        {
            get
            {
                var modules = applicationContextAccessor?.ApplicationContext?.MetaData.Modules;
                if (modules == null)
                    yield break;
                foreach (var table in this.Queries.OfType<SelectQuery>().SelectMany(query => query.Tables))
                {
                    var tableName = table.Name.Split('.').Last();
                    var module = modules.FirstOrDefault(m => string.Equals(m.TableName, tableName, System.StringComparison.OrdinalIgnoreCase));
                    if (module != null)
                        yield return new TableMapping { ModuleSequence = module.Sequence, TableName = table.Name };
                }
            }
        }

        /// <summary>
        /// Takes the connection from the current context; when <paramref name="force"/> is false,
        /// only if it has none yet.
        /// </summary>
        public void RefreshConnectionParameters(bool force)
        {
            var context = applicationContextAccessor?.ApplicationContext;
            if (context != null && (force || this.ConnectionString == null))
                this.ConnectionString = context.MerlinConnection.ConnectionString;
        }

        /// <summary>
        /// The name the query returns its records' sequence under, or null when it does not.
        /// </summary>
        public string GetIdParameterName(string queryName)
        {
            var query = this.Queries[queryName] as SelectQuery;
            return query?.Columns.FirstOrDefault(column => (column.Expression as ColumnExpression)?.ColumnName == SequenceColumn)?.ActualName;
        }
    }

    /// <summary>
    /// A report data source over the client-management server's tables.
    /// </summary>
    public partial class BcmSqlReportDataSource : SqlReportDataSource
    {
    }

    /// <summary>
    /// Builds report data sources from their settings.
    /// </summary>
    public interface IDataSourceInitializer
    {
    }

    /// <summary>
    /// Builds the SQL report data source of the product's database from table mappings.
    /// </summary>
    public class SqlDataSourceInitializer : IDataSourceInitializer
    {
        protected ApplicationContext ApplicationContext { get; }

        public SqlDataSourceInitializer(ApplicationContext applicationContext)
        {
            this.ApplicationContext = applicationContext;
        }

        /// <summary>
        /// The name of the data source built; reports find their data source again by it.
        /// </summary>
        public virtual string DataSourceName => "SqlDataSource";

        /// <summary>
        /// A data source with one query per mapping (a list of <see cref="TableMapping"/>; other
        /// entries are skipped), named after the module and selecting its stored fields under the
        /// names the designer gives them (<see cref="ReportDataSourceFactory.GetColumnAlias"/>),
        /// excluded fields left out.
        /// </summary>
        public object CreateDataSource(object settings)
        {
            var source = this.NewDataSource();
            source.Name = this.DataSourceName;
            foreach (var mapping in ((IEnumerable<TableMapping>)settings).Where(m => m != null))
            {
                var module = this.ApplicationContext.MetaData.Modules.GetModuleBySequence(mapping.ModuleSequence);
                var table = new Table { Name = mapping.TableName };
                var query = new SelectQuery { Name = module?.DisplayName ?? mapping.TableName };
                query.Tables.Add(table);
                foreach (var field in module?.Fields.Where(f => !f.IsVirtual) ?? Enumerable.Empty<IMField>())
                {
                    if (this.ApplicationContext.FeatureManager.isFieldExcluded(module.Sequence, field.Sequence))
                        continue;
                    query.Columns.Add(new Column { Expression = new ColumnExpression { ColumnName = field.name, Table = table }, Alias = ReportDataSourceFactory.GetColumnAlias(field) });
                }
                source.Queries.Add(query);
            }
            return source;
        }

        protected virtual SqlReportDataSource NewDataSource() => new SqlReportDataSource();
    }

    /// <summary>
    /// Builds the SQL report data source of the client-management server's tables.
    /// </summary>
    public class BcmSqlDataSourceInitializer : SqlDataSourceInitializer
    {
        public BcmSqlDataSourceInitializer(ApplicationContext applicationContext) : base(applicationContext)
        {
        }

        public override string DataSourceName => "BcmSqlDataSource";

        protected override SqlReportDataSource NewDataSource() => new BcmSqlReportDataSource();
    }
}

/*
 * Builds the data sources a report can bind to and keeps report queries in step with report
 * filters. GetDataSources loads the registered source records and narrows them by id or by module.
 * It gets an instance of each type through the cache and merges the SQL ones through
 * DataSourceAggregator. For an existing report opened with explicit ids, it then rewrites the
 * stored report so its SQL parts point at the new sources. The RefreshDataSource overloads run
 * from the static OnDataSourceDemanded handler and from the designer: they turn bracketed column
 * names in a filter into underlying column names and push the filter and report parameters into
 * the bound SelectQuery. In the designer, the query's columns are first rebuilt from module field
 * metadata, with aliases from GetColumnAlias.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.DataAccess.Sql;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using NAMMETADATALib;
using TrackIt.Core.DAL.BOM.Reporting;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.DAL.Reporting;
using TrackIt.Core.Utilities.Common;
using TrackIt.Core.Utilities.Web;
using ReportType = TrackIt.Core.DAL.BOM.Reporting.ReportType;

namespace TrackIt.Core.BLL.Reporting
{
    public class ReportDataSourceFactory : IDisposable
    {
        /// <summary>
        /// Matches each run of characters outside ASCII letters, digits, underscore and space;
        /// GetColumnAlias uses it both to test an alias and to replace within it.
        /// </summary>
        public const string IllegalCharactersPattern = @"[^a-zA-Z0-9_ ]+";

        /// <summary>
        /// Store for data source instances, keyed per type and source record id in GetDataSources.
        /// </summary>
        private ICacheService CacheService { get; }
        /// <summary>
        /// The context of this factory; the designer refresh hands it on to GetReportQuery.
        /// </summary>
        private ApplicationContext ApplicationContext { get; set; }

        /// <summary>
        /// Replacements that GetColumnAlias applies to characters the pattern flags; being static
        /// and public, one map serves every factory.
        /// </summary>
        public static IDictionary<string, string> IllegalCharactersReplacement = new Dictionary<string, string>()
        {
            {"&", ""},
            {"#", "No"},
            {".", " "}
        };

        public ReportDataSourceFactory(ApplicationContext applicationContext, ICacheService cacheService)
        {
            ApplicationContext = applicationContext;
            CacheService = cacheService;
        }

        public static void InitializeInstance(ApplicationContextAccessor applicationContextAccessor)
        {
            // Hands the accessor to SqlReportDataSource's static setup; the factory stores nothing
            // from it.
            SqlReportDataSource.InitializeInstance(applicationContextAccessor);
        }

        public IDictionary<string, object> GetDataSources(Report report, int cat, IList<int> dss)
        {
            using (var reportingBLL = new Reporting(ApplicationContext))
            {
                var sources = reportingBLL.GetReportDataSources();
                // An explicit id list takes priority; with none, a business-object report gets
                // only sources registered for its module, and any other report type keeps every
                // source.
                if (dss != null && dss.Count != 0)
                {
                    sources = sources.Where(source => dss.Contains(source.Id)).ToList();
                }
                else if (report.Type == ReportType.BusinessObject)
                {
                    sources = sources.Where(source => source.Modules.Any(m => m.Equals(report.Module))).ToList();
                }
                var dataSourcesAggregator = new DataSourceAggregator(ApplicationContext);
                sources.ToList().ForEach(s =>
                {
                    // Each record names its type as a string; a name that does not resolve is
                    // skipped without failing the rest of the list.
                    var type = System.Type.GetType(s.Type);
                    if (type == null) return;
                    // The cache key combines type and record id, so two records of the same type
                    // keep separate instances; the lambda given to the cache builds one through
                    // the parameterless constructor.
                    dataSourcesAggregator.Process(s.DisplayText, CacheService.GetOrSet(CacheKeys.GetObjectKey(type, s.Id), () => Activator.CreateInstance(type)), s.Settings);
                });
                var dataSources = dataSourcesAggregator.GetResult();
                // Only an existing report opened with an explicit id list has its stored
                // definition rewritten; a new report has nothing saved to update.
                if (dss != null && dss.Count != 0 && !report.IsNew)
                {
                    var sqlDataSources = dataSources.Select(pair => pair.Value).OfType<SqlReportDataSource>().ToList();
                    if (sqlDataSources.Count > 0)
                    {
                        ReplaceReportDataSource(report.Id, sqlDataSources);
                    }
                }

                return dataSources;
            }
        }

        /// <summary>
        /// Static handler for the report's data-source-demanded event; the sender must be an
        /// XtraReportTemplate or the cast throws. It runs in non-designer mode, so parts without a
        /// filter are left untouched.
        /// </summary>
        public static void OnDataSourceDemanded(object sender, EventArgs eventArgs)
        {
            var xtraReport = (XtraReportTemplate)sender;
            RefreshDataSource(xtraReport.DataSource, xtraReport.DataMember, xtraReport.FilterString, xtraReport.Parameters, false);
            foreach (var detailReport in xtraReport.Controls.OfType<DetailReportBand>())
            {
                RefreshDataSource(detailReport, xtraReport.Parameters);
            }
        }

        public void RefreshDataSource(XtraReport xtraReport)
        {
            // Designer mode rebuilds the top query from module metadata even when the filter is
            // empty; the detail bands below still go through non-designer mode.
            RefreshDataSource(xtraReport.DataSource, xtraReport.DataMember, xtraReport.FilterString, xtraReport.Parameters, true, ApplicationContext);
            foreach (var detailReport in xtraReport.Controls.OfType<DetailReportBand>())
            {
                RefreshDataSource(detailReport, xtraReport.Parameters);
            }
        }

        private static void RefreshDataSource(object dataSource, string dataMember, string filterString, ParameterCollection parameters, bool isDesigner = false, ApplicationContext applicationContext = null)
        {
            // Connection parameters are refreshed before any early return, so a SQL report source
            // gets them even when no filter is applied.
            var source = dataSource as SqlDataSource;
            (source as SqlReportDataSource)?.RefreshConnectionParameters(false);
            // && binds tighter than ||, so this returns for a non-SQL source, or for an empty
            // filter outside the designer.
            if (source == null || string.IsNullOrEmpty(filterString) && !isDesigner) return;
            var queryName = dataMember;
            if (string.IsNullOrEmpty(queryName)) return;
            var query = source.Queries[queryName] as SelectQuery;
            if (isDesigner)
            {
                query = GetReportQuery(source, queryName, applicationContext);
            }

            if (query == null) return;
            var applyQueryFilter = true;
            // Each [name] in the filter is looked up by the column's ActualName and replaced by
            // its underlying column name; e.g. "[Ticket No] = 5" with a column aliased "Ticket No"
            // over TICKETNO becomes "[TICKETNO] = 5".
            filterString = Regex.Replace(filterString, @"\[([^\]]+)\]", match =>
            {
                var column = query.Columns.OfType<Column>().FirstOrDefault(c => c.ActualName.Equals(match.Groups[1].Value));
                if (column == null)
                    applyQueryFilter = false;
                return column == null ? match.Value : $"[{((ColumnExpression)column.Expression).ColumnName}]";
            });

            // If any bracketed name has no matching column, the whole filter is dropped and the
            // query's parameters and filter stay as they were.
            if (!applyQueryFilter) return;
            // Report parameters are copied in so that parameter references in the filter resolve
            // against the query; copies made by an earlier call are replaced.
            foreach (var copied in query.Parameters.Where(q => parameters.Cast<Parameter>().Any(p => p.Name == q.Name)).ToList())
                query.Parameters.Remove(copied);
            // Each report parameter becomes a QueryParameter carrying the value it has at this
            // call.
            query.Parameters.AddRange(parameters.Cast<Parameter>().Select(parameter => new QueryParameter(parameter.Name, parameter.Type, parameter.Value)));
            query.FilterString = filterString;
        }

        /// <summary>
        /// Visits the band and its direct sub-bands, passing the top report's parameters to each;
        /// bands nested deeper are not visited.
        /// </summary>
        private static void RefreshDataSource(DetailReportBand detailReport, ParameterCollection parameters)
        {
            RefreshDataSource(detailReport.DataSource, detailReport.DataMember, detailReport.FilterString, parameters);
            foreach (var subDetailReport in detailReport.Controls.OfType<DetailReportBand>())
            {
                RefreshDataSource(subDetailReport.DataSource, subDetailReport.DataMember, subDetailReport.FilterString, parameters);
            }
        }

        private static SelectQuery GetReportQuery(SqlDataSource source, string queryName, ApplicationContext applicationContext)
        {
            var ds = source as SqlReportDataSource;
            // The query's tables are matched against the source's table mappings to find the
            // module the query reads.
            var query = ds.Queries[queryName] as SelectQuery;
            // Compares the part after the last dot, so "dbo.TASKS" matches "x.TASKS" and "TASKS".
            var table = ds.Mappings.FirstOrDefault(m => query.Tables.Any(info => info.Name.Split('.').Last().Equals(m.TableName.Split('.').Last())));
            if (table != null)
            {
                var module = applicationContext.MetaData.Modules.GetModuleBySequence(table.ModuleSequence);
                if (module != null)
                {
                    IMFields fields = module.Fields;
                    var columns = new List<Column>();
                    // Every rebuilt column refers to the query's first table.
                    Table queryTable = query.Tables[0];
                    for (int i = 0; i < fields.Count; i++)
                    {
                        var field = fields.GetFieldByIndex(i);
                        var column = new Column
                        {
                            Expression = new ColumnExpression
                            {
                                ColumnName = field.name,
                                Table = queryTable
                            }
                        };
                        // Fields the feature manager excludes for this module are left out of the
                        // rebuilt column list.
                        if (field == null || applicationContext.FeatureManager.isFieldExcluded(module.Sequence, field.Sequence)) continue;
                        column.Alias = GetColumnAlias(field);
                        columns.Add(column);
                    }
                    // The existing columns are replaced wholesale, so columns not backed by a
                    // module field disappear from the query.
                    query.Columns.Clear();
                    columns.ForEach(column => query.Columns.Add(column));
                }
            }

            return query;
        }

        /// <summary>
        /// The name a field's query column goes by: the SEQUENCE field keeps its raw name; other fields
        /// take their display name, through the replacement map (e.g. "Ticket #" becomes "Ticket No").
        /// </summary>
        public static string GetColumnAlias(IMField field)
        {
            var alias = field.BaseName == "SEQUENCE" ? field.name : field.DisplayName;
            if (StringHelper.HasIllegalCharacters(alias, IllegalCharactersPattern))
            {
                alias = StringHelper.ReplaceIllegalCharacters(alias, IllegalCharactersReplacement, IllegalCharactersPattern);
            }
            return alias;
        }

        /// <summary>
        /// Loads the stored layout of the report, points its SQL-bound parts at the newly built
        /// sources, and saves it back only when the report or a detail band changed.
        /// </summary>
        private void ReplaceReportDataSource(int id, List<SqlReportDataSource> sqlReportDataSources)
        {
            using (var reportStorageHelper = new ReportStorageHelper(ApplicationContext))
            {
                var report = reportStorageHelper.LoadXtraReport(id.ToString());
                if (report == null) return;
                var saveReport = false;
                ReplaceDataSource(report.DataSource, report.DataMember, sqlReportDataSources, (source, dataMember) =>
                {
                    report.DataSource = source;
                    report.DataMember = dataMember;
                    saveReport = true;
                });
                foreach (var detailReport in report.Controls.OfType<DetailReportBand>())
                {
                    ReplaceDataSource(detailReport, sqlReportDataSources, (band, source, dataMember) =>
                    {
                        band.DataSource = source;
                        band.DataMember = dataMember;
                        saveReport = true;
                    });
                }

                // Calculated fields are updated only alongside a change to the report or a band; a
                // change in them alone does not cause a save.
                if (!saveReport) return;
                foreach (var calculatedField in report.CalculatedFields)
                {
                    ReplaceDataSource(calculatedField.DataSource, calculatedField.DataMember, sqlReportDataSources, (source, member) =>
                    {
                        calculatedField.DataSource = source;
                        calculatedField.DataMember = member;
                    });
                }

                reportStorageHelper.SaveReport(report, id.ToString());
            }
        }

        private static void ReplaceDataSource(object dataSource, string dataMember, IEnumerable<SqlReportDataSource> sqlReportDataSources, Action<SqlReportDataSource, string> callbackAction)
        {
            // Sources are matched by Name; nothing happens for a non-SQL source, when no new
            // source has that name, or when the match Equals the current one.
            if (!(dataSource is SqlReportDataSource ds)) return;
            var newDataSource = sqlReportDataSources.FirstOrDefault(source => source.Name.Equals(ds.Name));
            if (newDataSource != null && !ds.Equals(newDataSource))
            {
                // The data member is kept only when the new source has a query of that name;
                // otherwise it is cleared to null so the part is not bound to a missing query.
                if (!string.IsNullOrEmpty(dataMember) && !newDataSource.Queries.Any(query => query.Name.Equals(dataMember)))
                {
                    dataMember = null;
                }
                callbackAction(newDataSource, dataMember);
            }
        }

        /// <summary>
        /// The callback gets the band whose source is replaced: the band itself or one of its sub-bands.
        /// </summary>
        private static void ReplaceDataSource(DetailReportBand detailReport, List<SqlReportDataSource> sqlReportDataSources, Action<DetailReportBand, SqlReportDataSource, string> callbackAction)
        {
            ReplaceDataSource(detailReport.DataSource, detailReport.DataMember, sqlReportDataSources, (source, dataMember) => callbackAction(detailReport, source, dataMember));
            foreach (var subDetailReport in detailReport.Controls.OfType<DetailReportBand>())
            {
                ReplaceDataSource(subDetailReport.DataSource, subDetailReport.DataMember, sqlReportDataSources, (source, dataMember) => callbackAction(subDetailReport, source, dataMember));
            }
        }

        /// <summary>
        /// Empty; the type implements IDisposable so callers can hold it in a using block.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Collects data sources: SQL ones are merged per initializer type, others are kept under
        /// their display name.
        /// </summary>
        private class DataSourceAggregator
        {
            private readonly ApplicationContext _applicationContext;
            /// <summary>
            /// Keyed by initializer instance but looked up by its runtime type, so there is at most
            /// one entry per initializer class; each value is the List&lt;TableMapping&gt; built in
            /// Process.
            /// </summary>
            private readonly Dictionary<IDataSourceInitializer, object> _dataSourceSettings = new Dictionary<IDataSourceInitializer, object>();
            private readonly Dictionary<string, object> _dataSources = new Dictionary<string, object>();

            public DataSourceAggregator(ApplicationContext applicationContext)
            {
                _applicationContext = applicationContext;
            }

            public void Process(string name, object source, IEnumerable<object> sourceSettings)
            {
                if (source is SqlReportDataSource)
                {
                    // BcmSqlReportDataSource gets the Bcm initializer; every other SQL report
                    // source gets the plain one.
                    var sourceInitializer = source is BcmSqlReportDataSource ? (SqlDataSourceInitializer) new BcmSqlDataSourceInitializer(_applicationContext) : new SqlDataSourceInitializer(_applicationContext);
                    var existSource = _dataSourceSettings.FirstOrDefault(settings => settings.Key.GetType() == sourceInitializer.GetType());
                    // Settings that are not a TableMapping become null entries in the list.
                    var tableMappings = sourceSettings.Select(o => o as TableMapping).ToList();
                    // FirstOrDefault on a dictionary yields a pair with a null Key when no entry
                    // of this initializer type exists yet. E.g. three plain SQL records with 2, 1
                    // and 4 mappings end up as one entry holding 7 mappings.
                    if (existSource.Key == null)
                    {
                        _dataSourceSettings.Add(sourceInitializer, tableMappings);
                    }
                    else
                    {
                        ((List<TableMapping>)existSource.Value).AddRange(tableMappings);
                    }
                }
                else
                {
                    // Non-SQL sources are keyed by display name; Dictionary.Add throws if two
                    // share a name.
                    _dataSources.Add(name, source);
                }
            }

            public Dictionary<string, object> GetResult()
            {
                foreach (var pair in _dataSourceSettings)
                {
                    if (!(pair.Key is SqlDataSourceInitializer sourceInitializer)) continue;
                    // Each merged group becomes one data source, named by its initializer and
                    // built from all the mappings gathered for it.
                    _dataSources.Add(sourceInitializer.DataSourceName, sourceInitializer.CreateDataSource(pair.Value));
                }

                return _dataSources;
            }
        }
    }
}

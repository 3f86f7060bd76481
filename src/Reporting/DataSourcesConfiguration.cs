/*
 * Binds the "dataSourcesConfiguration" XML section to a list of report data sources. It fills in
 * each source's module list on read when the list is absent or empty. Those module numbers are
 * derived from the source's table mappings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using TrackIt.Core.Configuration;
using TrackIt.Core.DAL.BOM.Reporting;

namespace TrackIt.Core.BLL.Reporting
{
    [XmlType(TypeName = "dataSourcesConfiguration")]
    public class DataSourcesConfiguration : XmlConfigurationDataHandler
    {
        public const string SectionName = "dataSourcesConfiguration";
        private List<ReportDataSource> _dataSources;

        #region Properties
        public List<ReportDataSource> DataSources
        {
            get
            {
                // A null or empty list is returned as is, so callers must handle a null
                // DataSources.
                if (_dataSources != null && _dataSources.Count > 0)
                {
                    _dataSources.ForEach(source =>
                    {
                        if (source.Modules == null || source.Modules.Count == 0)
                        {
                            // The module list is taken from the ModuleSequence of every
                            // TableMapping among the source's Settings, in order; for example,
                            // mappings with sequences 12 and 40 give [12, 40]. The source object
                            // itself is changed, so later reads see a non-empty list and skip this
                            // step.
                            source.Modules = new List<int>(source.Settings.OfType<TrackIt.Core.DAL.Reporting.TableMapping>().Select(mapping => mapping.ModuleSequence));
                        }
                    });
                }
                return this._dataSources;
            }
            set { this._dataSources = value; }
        }

        #endregion

        public DataSourcesConfiguration()
        {
        }
    }
}

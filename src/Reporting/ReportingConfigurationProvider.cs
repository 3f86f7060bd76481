/*
 * Hands out the reporting configuration sections through the base provider's generic loader. Each
 * property passes its section's SectionName constant, and ComponentNamespace tells the base class
 * which namespace these sections belong to.
 */
using TrackIt.Core.Configuration;

namespace TrackIt.Core.BLL.Reporting
{
    public class ReportingConfigurationProvider : XmlConfigurationProvider
    {
        #region Implementation of IXmlConfigurationProvider

        protected override string ComponentNamespace
        {
            get
            {
                return "TrackIt.Core.BLL.Reporting";
            }
        }

        public DataSourcesConfiguration DataSourcesConfiguration
        {
            get
            {
                // Each read goes through GetConfiguration; whether the result is cached is up to
                // the base class.
                return GetConfiguration<DataSourcesConfiguration>(DataSourcesConfiguration.SectionName);
            }
        }

        public CategoriesConfiguration CategoriesConfiguration
        {
            get
            {
                return GetConfiguration<CategoriesConfiguration>(CategoriesConfiguration.SectionName);
            }
        }
        #endregion
    }
}

/*
 * Binds the XML configuration section "categoriesConfiguration" to a list of report categories
 * through XmlSerializer, with a parameterless constructor so the serializer can create it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using TrackIt.Core.Configuration;
using TrackIt.Core.DAL.BOM.Reporting;

namespace TrackIt.Core.BLL.Reporting
{
    [XmlType(TypeName = "categoriesConfiguration")]
    public class CategoriesConfiguration : XmlConfigurationDataHandler
    {
        /// <summary>
        /// Section key that ReportingConfigurationProvider passes to GetConfiguration to load this
        /// object.
        /// </summary>
        public const string SectionName = "categoriesConfiguration";

        #region Properties

        public List<ReportCategory> Categories { get; set; }

        #endregion

        public CategoriesConfiguration()
        {
        }
    }
}

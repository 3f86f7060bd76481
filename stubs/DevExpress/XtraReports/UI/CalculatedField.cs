// Stand-in for the DevExpress reporting library (CalculatedField, CalculatedFieldCollection of
// DevExpress.XtraReports.UI), which no package registry here serves. A calculated field keeps its
// data binding; nothing is calculated.
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace DevExpress.XtraReports.UI
{
    /// <summary>
    /// A report field computed over a data source.
    /// </summary>
    public class CalculatedField
    {
        /// <summary>
        /// Object the field's data comes from.
        /// </summary>
        public object DataSource { get; set; }

        /// <summary>
        /// Part of the data source the field reads, e.g. the name of a query.
        /// </summary>
        public string DataMember { get; set; }

        /// <summary>
        /// Writes the field as a layout element.
        /// </summary>
        internal XElement WriteLayout(LayoutWriter writer)
        {
            XElement element = new XElement("CalculatedField");
            element.SetAttributeValue("DataSource", writer.GetReference(this.DataSource));
            element.SetAttributeValue("DataMember", this.DataMember);
            return element;
        }

        /// <summary>
        /// Reads a field from a layout element.
        /// </summary>
        internal static CalculatedField ReadLayout(XElement element, LayoutReader reader)
        {
            return new CalculatedField
            {
                DataSource = reader.Resolve((string)element.Attribute("DataSource")),
                DataMember = (string)element.Attribute("DataMember")
            };
        }
    }

    /// <summary>
    /// The calculated fields of a report.
    /// </summary>
    public class CalculatedFieldCollection : Collection<CalculatedField>
    {
    }
}

// Stand-in for the DevExpress reporting library (XtraReport of DevExpress.XtraReports.UI), which
// no package registry here serves. A report keeps its bands, parameters, calculated fields, data
// source, data member, filter and names, and saves and loads them as layout XML (see
// LayoutWriter); it builds no document and renders nothing.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports.UI
{
    /// <summary>
    /// A report: its layout (bands), parameters, calculated fields and data binding.
    /// </summary>
    public class XtraReport : XtraReportBase, ISupportInitialize
    {
        /// <summary>
        /// Name a new report gets, as in the designer.
        /// </summary>
        internal const string DefaultName = "XtraReport";

        /// <summary>
        /// Creates an empty report named "XtraReport".
        /// </summary>
        public XtraReport()
        {
            this.Name = DefaultName;
            this.Parameters = new ParameterCollection();
            this.CalculatedFields = new CalculatedFieldCollection();
        }

        /// <summary>
        /// Name shown to users.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The report's parameters.
        /// </summary>
        public ParameterCollection Parameters { get; }

        /// <summary>
        /// The report's calculated fields.
        /// </summary>
        public CalculatedFieldCollection CalculatedFields { get; }

        /// <summary>
        /// Loads a report from layout XML written by <see cref="SaveLayoutToXml" />. The report is of
        /// the type named in the layout when that type can be found and created, else a plain
        /// <see cref="XtraReport" />. Data sources are created anew from the types named in the
        /// layout.
        /// </summary>
        /// <param name="stream">Stream holding the layout XML.</param>
        /// <param name="loadState">Whether the stored parameter values are restored.</param>
        public static XtraReport FromStream(Stream stream, bool loadState)
        {
            XElement root = XDocument.Load(stream).Root;
            Type type = LayoutReader.FindType((string)root.Attribute("ControlType"));
            XtraReport report = type != null && typeof(XtraReport).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                ? (XtraReport)Activator.CreateInstance(type)
                : new XtraReport();
            report.ReadLayout(root, new LayoutReader(root, null, loadState));
            return report;
        }

        /// <summary>
        /// Writes the report's layout to the stream as XML; the stream is left open.
        /// </summary>
        public void SaveLayoutToXml(Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true, CloseOutput = false };
            using (XmlWriter xmlWriter = XmlWriter.Create(stream, settings))
            {
                new XDocument(new LayoutWriter().WriteReport(this)).Save(xmlWriter);
            }
        }

        /// <summary>
        /// Makes this report a copy of the given one: names, bands, parameters, calculated fields,
        /// filter and data binding. Bands and parameters are copied; data sources are shared.
        /// </summary>
        /// <param name="source">The report to copy.</param>
        /// <param name="forceDataSource">
        /// True to take the source's data source and data member; false to keep this report's own.
        /// </param>
        public void CopyFrom(XtraReport source, bool forceDataSource)
        {
            object dataSource = this.DataSource;
            string dataMember = this.DataMember;
            LayoutWriter writer = new LayoutWriter();
            XElement layout = writer.WriteReport(source);
            this.ReadLayout(layout, new LayoutReader(layout, writer.Components, true));
            if (!forceDataSource)
            {
                this.DataSource = dataSource;
                this.DataMember = dataMember;
            }
        }

        /// <summary>
        /// Called when the report needs its data. Nothing is built here, so there is nothing to do;
        /// derived reports bind their data sources in an override.
        /// </summary>
        protected virtual void OnDataSourceDemanded(EventArgs e)
        {
        }

        /// <inheritdoc />
        void ISupportInitialize.BeginInit()
        {
        }

        /// <inheritdoc />
        void ISupportInitialize.EndInit()
        {
        }

        /// <inheritdoc />
        internal override void WriteLayout(XElement element, LayoutWriter writer)
        {
            base.WriteLayout(element, writer);
            element.SetAttributeValue("DisplayName", this.DisplayName);
            if (this.Parameters.Count > 0)
            {
                element.Add(new XElement("Parameters", this.Parameters.Select(parameter => parameter.WriteLayout())));
            }
            if (this.CalculatedFields.Count > 0)
            {
                element.Add(new XElement("CalculatedFields", this.CalculatedFields.Select(field => field.WriteLayout(writer))));
            }
        }

        /// <inheritdoc />
        internal override void ReadLayout(XElement element, LayoutReader reader)
        {
            base.ReadLayout(element, reader);
            this.DisplayName = (string)element.Attribute("DisplayName");
            this.Parameters.Clear();
            foreach (XElement item in element.Elements("Parameters").Elements("Parameter"))
            {
                this.Parameters.Add(Parameter.ReadLayout(item, reader.LoadState));
            }
            this.CalculatedFields.Clear();
            foreach (XElement item in element.Elements("CalculatedFields").Elements("CalculatedField"))
            {
                this.CalculatedFields.Add(CalculatedField.ReadLayout(item, reader));
            }
        }
    }
}

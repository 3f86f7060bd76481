// Stand-in for the DevExpress reporting library (bands of DevExpress.XtraReports.UI), which no
// package registry here serves. Bands keep what they are given; nothing is laid out or printed.
using System.Globalization;
using System.Xml.Linq;

namespace DevExpress.XtraReports.UI
{
    /// <summary>
    /// A horizontal section of a report.
    /// </summary>
    public abstract class Band : XRControl
    {
        /// <summary>
        /// Creates a band with no children.
        /// </summary>
        protected Band()
        {
        }

        /// <summary>
        /// Creates a band whose children are held in the given collection.
        /// </summary>
        internal Band(XRControlCollection controls)
            : base(controls)
        {
        }

        /// <summary>
        /// Height of the band in report units.
        /// </summary>
        public float Height { get; set; }

        /// <inheritdoc />
        internal override void WriteLayout(XElement element, LayoutWriter writer)
        {
            base.WriteLayout(element, writer);
            element.SetAttributeValue("Height", this.Height.ToString("R", CultureInfo.InvariantCulture));
        }

        /// <inheritdoc />
        internal override void ReadLayout(XElement element, LayoutReader reader)
        {
            base.ReadLayout(element, reader);
            string height = (string)element.Attribute("Height");
            this.Height = height == null ? 0 : float.Parse(height, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The bands of a report or of a detail report band.
    /// </summary>
    public class BandCollection : XRControlCollection
    {
        /// <summary>
        /// Adds the given bands in order.
        /// </summary>
        public void AddRange(Band[] bands)
        {
            foreach (Band band in bands)
            {
                this.Add(band);
            }
        }
    }

    /// <summary>
    /// The band printed once per data row.
    /// </summary>
    public class DetailBand : Band
    {
    }

    /// <summary>
    /// The top page margin.
    /// </summary>
    public class TopMarginBand : Band
    {
    }

    /// <summary>
    /// The bottom page margin.
    /// </summary>
    public class BottomMarginBand : Band
    {
    }

    /// <summary>
    /// What a report and a detail report band share: bands of their own and a data source, data
    /// member and filter.
    /// </summary>
    public abstract class XtraReportBase : Band
    {
        private string filterString = string.Empty;

        /// <summary>
        /// Creates an element with no bands.
        /// </summary>
        protected XtraReportBase()
            : base(new BandCollection())
        {
        }

        /// <summary>
        /// The bands; the same collection as <see cref="XRControl.Controls" />.
        /// </summary>
        public BandCollection Bands
        {
            get { return (BandCollection)this.Controls; }
        }

        /// <summary>
        /// Object the data comes from, e.g. a SQL data source.
        /// </summary>
        public object DataSource { get; set; }

        /// <summary>
        /// Part of the data source to use, e.g. the name of a query.
        /// </summary>
        public string DataMember { get; set; }

        /// <summary>
        /// Criteria the rows must meet, e.g. "[DUEDATE] &gt; ?p"; empty (never null) when none.
        /// </summary>
        public string FilterString
        {
            get { return this.filterString; }
            set { this.filterString = value ?? string.Empty; }
        }

        /// <inheritdoc />
        internal override void WriteLayout(XElement element, LayoutWriter writer)
        {
            base.WriteLayout(element, writer);
            element.SetAttributeValue("DataSource", writer.GetReference(this.DataSource));
            element.SetAttributeValue("DataMember", this.DataMember);
            element.SetAttributeValue("FilterString", this.FilterString.Length == 0 ? null : this.FilterString);
        }

        /// <inheritdoc />
        internal override void ReadLayout(XElement element, LayoutReader reader)
        {
            base.ReadLayout(element, reader);
            this.DataSource = reader.Resolve((string)element.Attribute("DataSource"));
            this.DataMember = (string)element.Attribute("DataMember");
            this.FilterString = (string)element.Attribute("FilterString");
        }
    }

    /// <summary>
    /// A nested report band with its own data member and filter; it may hold further detail
    /// report bands.
    /// </summary>
    public class DetailReportBand : XtraReportBase
    {
    }
}

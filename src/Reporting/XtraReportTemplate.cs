using System;
using System.IO;
using DevExpress.XtraReports.UI;

namespace TrackIt.Core.BLL.Reporting
{
    /// <summary>
    ///     This class demonstrates the mechanism allowing end-users to customize the report template stored in a file or
    ///     stream.
    /// </summary>
    public sealed class XtraReportTemplate : XtraReport
    {
        /// <summary>
        ///     Name of the report parameter that holds the ID.
        /// </summary>
        public const string IdParameterName = "id";
        private DetailBand Detail;

        private TopMarginBand TopMargin;
        private BottomMarginBand BottomMargin;
        private System.ComponentModel.IContainer components;

        /// <summary>
        ///     Initializes a new instance of the <see cref="XtraReportTemplate" /> class.
        /// </summary>
        public XtraReportTemplate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The factory runs before the base handler, so any data source it assigns is in place when
        /// the base logic runs.
        /// </summary>
        protected override void OnDataSourceDemanded(EventArgs e)
        {
            ReportDataSourceFactory.OnDataSourceDemanded(this, e);
            base.OnDataSourceDemanded(e);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="XtraReportTemplate" /> class.
        /// </summary>
        /// <param name="stream">Stream containing compiled layout.</param>
        /// <param name="loadState"></param>
        /// <param name="forceDataSource"></param>
        public XtraReportTemplate(Stream stream, bool loadState = true, bool forceDataSource = true) : this(FromStream(stream, loadState), forceDataSource)
        {
        }

        /// <summary>
        /// Builds the default bands first, then copies the given report over them. forceDataSource
        /// is passed straight to CopyFrom.
        /// </summary>
        public XtraReportTemplate(XtraReport report, bool forceDataSource = true)
            : this()
        {
            CopyFrom(report, forceDataSource);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Default layout: a detail band plus top and bottom margins, each set to a height of 100.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            Detail = new DetailBand();
            TopMargin = new TopMarginBand();
            BottomMargin = new BottomMarginBand();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            BottomMargin.Height = 100;
            TopMargin.Height = 100;
            Bands.AddRange(new Band[] { Detail, TopMargin, BottomMargin });
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
        }
    }
}

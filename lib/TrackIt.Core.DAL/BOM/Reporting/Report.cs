using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TrackIt.Core.DAL.Reporting;

namespace TrackIt.Core.DAL.BOM.Reporting
{
    /// <summary>
    /// How a report gets its data: through the business objects of its module, or as a report
    /// printed for one record (its "id" parameter).
    /// </summary>
    public enum ReportType
    {
        BusinessObject = 0,
        XtraReport = 1
    }

    /// <summary>
    /// A stored report: its title, category, module and layout (module 930).
    /// </summary>
    [Serializable]
    public class Report : BOMObject
    {
        public static int ModuleSequence => 930;

        /// <summary>
        /// Field sequences of the report module.
        /// </summary>
        public static class Fields
        {
            public const int RowNumber = 1;
            public const int Module = 2;
            public const int Category = 3;
            public const int Title = 5;

            /// <summary>
            /// The layout, the largest field.
            /// </summary>
            public const int DataView = 8;
            public const int ChartReport = 10;
            public const int AllModules = 11;
        }

        /// <summary>
        /// Category ids the code treats apart.
        /// </summary>
        public static class ReportCategories
        {
            public const int PurchaseItemReport = 5;
        }

        [ModuleField(Fields.Module)]
        public int Module { get; set; }

        [ModuleField(Fields.Category)]
        public int Category { get; set; }

        [ModuleField(4)]
        public ReportType Type { get; set; }

        [ModuleField(Fields.Title)]
        public string Title { get; set; }

        [ModuleField(6)]
        public string Description { get; set; }

        /// <summary>
        /// The module sequences, comma separated, whose data sources a new report's layout starts
        /// with.
        /// </summary>
        [ModuleField(7)]
        public string DataSources { get; set; }

        [ModuleField(Fields.DataView)]
        public byte[] Layout { get; set; }

        [ModuleField(9)]
        public bool HasParameters { get; set; }

        [ModuleField(Fields.ChartReport)]
        public bool ChartReport { get; set; }

        /// <summary>
        /// Whether this chart report is the preview of its module when no report is asked for.
        /// </summary>
        [ModuleField(Fields.AllModules)]
        public bool AllModules { get; set; }

        /// <summary>
        /// A copy of the report's values as a new, unsaved report.
        /// </summary>
        public Report Clone()
        {
            var copy = (Report)this.CloneObject();
            copy.Id = 0;
            return copy;
        }
    }

    /// <summary>
    /// A category of reports, from the reporting configuration, with the modules its reports
    /// are about.
    /// </summary>
    [Serializable]
    public class ReportCategory
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Whether only a system administrator sees the category.
        /// </summary>
        [XmlAttribute]
        public bool IsSystemAdminRequired { get; set; }

        [XmlArrayItem("Module")]
        public List<int> Modules { get; set; } = new List<int>();

        public ReportCategory Clone()
        {
            var copy = (ReportCategory)this.MemberwiseClone();
            copy.Modules = new List<int>(this.Modules);
            return copy;
        }
    }

    /// <summary>
    /// A data source reports may use, from the reporting configuration: the type that supplies
    /// it and its settings (for SQL sources, the tables of its modules).
    /// </summary>
    [Serializable]
    public class ReportDataSource
    {
        [XmlAttribute]
        public int Id { get; set; }

        /// <summary>
        /// The assembly-qualified name of the data source's type.
        /// </summary>
        [XmlAttribute]
        public string Type { get; set; }

        [XmlAttribute]
        public string DisplayText { get; set; }

        [XmlArrayItem("Module")]
        public List<int> Modules { get; set; } = new List<int>();

        [XmlArrayItem(typeof(TableMapping))]
        public List<object> Settings { get; set; } = new List<object>();
    }
}

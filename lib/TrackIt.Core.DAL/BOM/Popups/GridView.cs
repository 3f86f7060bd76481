using System;
using System.Collections.Generic;
using System.Linq;
using NAMMETADATALib;
using Newtonsoft.Json;
using TrackIt.Core.DAL.BOM.Common.Grids;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.DAL.BOM.Popups
{
    /// <summary>
    /// Where a grid view's columns come from: a module's fields, a popup tab's folders or the
    /// folders of a form's tab.
    /// </summary>
    public enum GridViewSourceType
    {
        Module,
        Tab,
        FormTab
    }

    public enum GridViewFilterOperator
    {
        Equals,
        In
    }

    public enum GridViewFilterLogicalOperator
    {
        And,
        Or
    }

    /// <summary>
    /// The definition of a popup's grid: the view (module) it lists, the field whose value is
    /// picked, how the picked record's fields map to the caller's fields, and its layout and
    /// filters.
    /// </summary>
    [Serializable]
    public class GridView
    {
        public GridView(ApplicationContext applicationContext)
        {
            this.ApplicationContext = applicationContext;
        }

        [JsonIgnore]
        public ApplicationContext ApplicationContext { get; set; }

        public GridViewSourceType SourceType { get; set; }

        /// <summary>
        /// The sequence of the module listed.
        /// </summary>
        public int viewSequence { get; set; }

        /// <summary>
        /// The field of the view whose value is picked.
        /// </summary>
        public int viewFieldSequence { get; set; }

        /// <summary>
        /// The title: a resource id (int) or the text.
        /// </summary>
        public object viewDisplayName { get; set; }

        /// <summary>
        /// "callerField=viewField" pairs, comma-separated; null when there are none.
        /// </summary>
        public string columnMappings { get; set; }

        public GridViewLayout layout { get; set; } = new GridViewLayout();

        /// <summary>
        /// The caller's condition on the view, with column names.
        /// </summary>
        public string sqlFilters { get; set; }

        /// <summary>
        /// Rows a page shows; 0 for the grid's own default.
        /// </summary>
        public int pageSize { get; set; }

        /// <summary>
        /// The module listed, from the metadata.
        /// </summary>
        [JsonIgnore]
        public IMModule ViewModule => this.ApplicationContext.MetaData.Modules.GetModuleBySequence(this.viewSequence);

        /// <summary>
        /// A copy whose layout and filters are copies too.
        /// </summary>
        public GridView Clone()
        {
            var copy = (GridView)this.MemberwiseClone();
            copy.layout = this.layout?.Clone();
            return copy;
        }
    }

    [Serializable]
    public class GridViewLayout
    {
        public List<GridViewColumn> columns { get; set; } = new List<GridViewColumn>();

        public GridViewSorter sorter { get; set; }

        /// <summary>
        /// The fields of the columns with their data types.
        /// </summary>
        public List<GridViewField> fields { get; set; } = new List<GridViewField>();

        /// <summary>
        /// Conditions the application puts on the rows listed.
        /// </summary>
        public List<GridViewFilter> appFilters { get; set; }

        /// <summary>
        /// The view's inactive flag field, when inactive rows are hidden.
        /// </summary>
        public int inActiveFieldSequence { get; set; }

        public GridViewLayout Clone()
        {
            var copy = (GridViewLayout)this.MemberwiseClone();
            copy.columns = this.columns?.Select(c => c.Clone()).ToList();
            copy.sorter = this.sorter?.Clone();
            copy.fields = this.fields?.Select(f => f.Clone()).ToList();
            copy.appFilters = this.appFilters?.Clone().ToList();
            return copy;
        }
    }

    [Serializable]
    public class GridViewColumn
    {
        public int field { get; set; }

        public string header { get; set; }

        public int width { get; set; }

        public GridViewColumn Clone() => (GridViewColumn)this.MemberwiseClone();
    }

    [Serializable]
    public class GridViewSorter
    {
        public int field { get; set; }

        public string fieldName { get; set; }

        /// <summary>
        /// "asc" or "desc".
        /// </summary>
        public string direction { get; set; }

        public GridViewSorter Clone() => (GridViewSorter)this.MemberwiseClone();
    }

    [Serializable]
    public class GridViewField
    {
        public int sequence { get; set; }

        public int dbType { get; set; }

        public int deType { get; set; }

        public GridViewField Clone() => (GridViewField)this.MemberwiseClone();
    }

    /// <summary>
    /// A condition on a field, or a group of conditions (filters) taken together.
    /// </summary>
    [Serializable]
    public class GridViewFilter
    {
        public int field { get; set; }

        public string value { get; set; }

        public GridViewFilterOperator @operator { get; set; }

        /// <summary>
        /// How the condition joins the next one.
        /// </summary>
        public GridViewFilterLogicalOperator logicalOperator { get; set; }

        public List<GridViewFilter> filters { get; set; }
    }

    /// <summary>
    /// The grid view of the popup of a module's field.
    /// </summary>
    public class GridViewMapping
    {
        public GridViewMapping(int moduleSequence, int fieldSequence)
        {
            this.ModuleSequence = moduleSequence;
            this.FieldSequence = fieldSequence;
        }

        public int ModuleSequence { get; }

        public int FieldSequence { get; }

        public GridView GridView { get; set; }
    }
}

// Stand-in for the DevExpress data-access library (SqlDataSource of DevExpress.DataAccess.Sql),
// which no package registry here serves. A SQL data source keeps its name, queries and result
// schema and writes them into the report layout; it opens no connection and runs no query.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.XtraReports.UI;

namespace DevExpress.DataAccess.Sql
{
    /// <summary>
    /// A data source made of named SQL queries.
    /// </summary>
    public class SqlDataSource
    {
        private readonly Dictionary<string, List<string>> resultSchema = new Dictionary<string, List<string>>();

        /// <summary>
        /// Creates a data source with no queries.
        /// </summary>
        public SqlDataSource()
        {
            this.Queries = new QueryCollection();
        }

        /// <summary>
        /// Name of the data source.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The queries, reached by index or by name.
        /// </summary>
        public QueryCollection Queries { get; }

        /// <summary>
        /// Rebuilds the result schema (the fields each query returns) from the queries: for a
        /// select query, the actual names of its columns, in order.
        /// </summary>
        public void RebuildResultSchema()
        {
            this.resultSchema.Clear();
            foreach (SelectQuery query in this.Queries.OfType<SelectQuery>())
            {
                this.resultSchema[query.Name ?? string.Empty] = query.Columns.Select(column => column.ActualName).ToList();
            }
        }

        /// <summary>
        /// Writes the name, queries and result schema to the data source's layout element.
        /// </summary>
        internal void WriteLayout(XElement element)
        {
            element.SetAttributeValue("Name", this.Name);
            element.Add(new XElement("Queries", this.Queries.Select(query => query.WriteLayout())));
            if (this.resultSchema.Count > 0)
            {
                element.Add(new XElement("ResultSchema", this.resultSchema.Select(view => new XElement("View",
                    new XAttribute("Name", view.Key),
                    view.Value.Select(field => new XElement("Field", new XAttribute("Name", field ?? string.Empty)))))));
            }
        }

        /// <summary>
        /// Replaces the name, queries and result schema with those of the layout element.
        /// </summary>
        internal void ReadLayout(XElement element)
        {
            this.Name = (string)element.Attribute("Name");
            this.Queries.Clear();
            foreach (XElement item in element.Elements("Queries").Elements("Query"))
            {
                this.Queries.Add(SqlQuery.ReadLayout(item));
            }
            this.resultSchema.Clear();
            foreach (XElement view in element.Elements("ResultSchema").Elements("View"))
            {
                this.resultSchema[(string)view.Attribute("Name")] = view.Elements("Field").Select(field => (string)field.Attribute("Name")).ToList();
            }
        }
    }
}

// Stand-in for the DevExpress data-access library (queries, columns, tables and query parameters
// of DevExpress.DataAccess.Sql), which no package registry here serves. A query keeps its
// definition and filter string; nothing is run.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using DevExpress.XtraReports.UI;

namespace DevExpress.DataAccess.Sql
{
    /// <summary>
    /// A named query of a SQL data source.
    /// </summary>
    public abstract class SqlQuery
    {
        /// <summary>
        /// Creates a query with no parameters.
        /// </summary>
        protected SqlQuery()
        {
            this.Parameters = new QueryParameterCollection();
        }

        /// <summary>
        /// Name of the query; reports and bands name it as their data member.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Parameters the query's filter refers to as "?Name".
        /// </summary>
        public QueryParameterCollection Parameters { get; }

        /// <summary>
        /// Writes the query as a layout element.
        /// </summary>
        internal XElement WriteLayout()
        {
            XElement element = new XElement("Query");
            element.SetAttributeValue("Type", LayoutWriter.GetTypeName(this.GetType()));
            element.SetAttributeValue("Name", this.Name);
            this.WriteDefinition(element);
            if (this.Parameters.Count > 0)
            {
                element.Add(new XElement("Parameters", this.Parameters.Select(parameter =>
                {
                    XElement item = new XElement("Parameter");
                    item.SetAttributeValue("Name", parameter.Name);
                    item.SetAttributeValue("Type", parameter.Type == null ? null : LayoutWriter.GetTypeName(parameter.Type));
                    LayoutWriter.WriteValue(item, parameter.Value);
                    return item;
                })));
            }
            return element;
        }

        /// <summary>
        /// Creates a query of the type a layout element names and reads it.
        /// </summary>
        internal static SqlQuery ReadLayout(XElement element)
        {
            Type type = LayoutReader.FindType((string)element.Attribute("Type"));
            SqlQuery query = type != null && typeof(SqlQuery).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                ? (SqlQuery)Activator.CreateInstance(type)
                : new SelectQuery();
            query.Name = (string)element.Attribute("Name");
            query.ReadDefinition(element);
            foreach (XElement item in element.Elements("Parameters").Elements("Parameter"))
            {
                Type parameterType = LayoutReader.FindType((string)item.Attribute("Type"));
                query.Parameters.Add(new QueryParameter((string)item.Attribute("Name"), parameterType, LayoutReader.ReadValue(item, parameterType)));
            }
            return query;
        }

        /// <summary>
        /// Writes what the query is made of.
        /// </summary>
        internal abstract void WriteDefinition(XElement element);

        /// <summary>
        /// Reads what the query is made of.
        /// </summary>
        internal abstract void ReadDefinition(XElement element);
    }

    /// <summary>
    /// A query that selects columns from tables, with an optional filter.
    /// </summary>
    public class SelectQuery : SqlQuery
    {
        /// <summary>
        /// Creates a query with no tables, columns or filter.
        /// </summary>
        public SelectQuery()
        {
            this.Tables = new List<Table>();
            this.Columns = new List<Column>();
        }

        /// <summary>
        /// The tables selected from.
        /// </summary>
        public List<Table> Tables { get; }

        /// <summary>
        /// The selected columns.
        /// </summary>
        public List<Column> Columns { get; }

        /// <summary>
        /// Criteria on column names, e.g. "[DUEDATE] &gt; ?p", or null for none.
        /// </summary>
        public string FilterString { get; set; }

        /// <inheritdoc />
        internal override void WriteDefinition(XElement element)
        {
            element.SetAttributeValue("FilterString", this.FilterString);
            element.Add(new XElement("Tables", this.Tables.Select(table => new XElement("Table", new XAttribute("Name", table.Name ?? string.Empty)))));
            element.Add(new XElement("Columns", this.Columns.Select(column =>
            {
                XElement item = new XElement("Column");
                item.SetAttributeValue("Alias", column.Alias);
                if (column.Expression is ColumnExpression expression)
                {
                    item.SetAttributeValue("Name", expression.ColumnName);
                    item.SetAttributeValue("Table", expression.Table?.Name);
                }
                return item;
            })));
        }

        /// <inheritdoc />
        internal override void ReadDefinition(XElement element)
        {
            this.FilterString = (string)element.Attribute("FilterString");
            this.Tables.Clear();
            foreach (XElement item in element.Elements("Tables").Elements("Table"))
            {
                this.Tables.Add(new Table { Name = (string)item.Attribute("Name") });
            }
            this.Columns.Clear();
            foreach (XElement item in element.Elements("Columns").Elements("Column"))
            {
                Column column = new Column { Alias = (string)item.Attribute("Alias") };
                string columnName = (string)item.Attribute("Name");
                if (columnName != null)
                {
                    // A column's table is the query's table of that name, as when it was built.
                    string tableName = (string)item.Attribute("Table");
                    column.Expression = new ColumnExpression
                    {
                        ColumnName = columnName,
                        Table = tableName == null ? null : this.Tables.FirstOrDefault(table => table.Name == tableName) ?? new Table { Name = tableName }
                    };
                }
                this.Columns.Add(column);
            }
        }
    }

    /// <summary>
    /// The queries of a SQL data source.
    /// </summary>
    public class QueryCollection : Collection<SqlQuery>
    {
        /// <summary>
        /// The query of the given name, or null when there is none.
        /// </summary>
        public SqlQuery this[string name]
        {
            get { return this.FirstOrDefault(query => query.Name == name); }
        }
    }

    /// <summary>
    /// A table a query selects from.
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Name of the table, e.g. "schema.table".
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// A selected column.
    /// </summary>
    public class Column
    {
        /// <summary>
        /// What the column selects, e.g. a <see cref="ColumnExpression" />.
        /// </summary>
        public SqlExpression Expression { get; set; }

        /// <summary>
        /// Name the column is returned under, or null to keep the column name.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// The alias when set, else the name of the selected table column.
        /// </summary>
        public string ActualName
        {
            get { return string.IsNullOrEmpty(this.Alias) ? (this.Expression as ColumnExpression)?.ColumnName : this.Alias; }
        }
    }

    /// <summary>
    /// Something a column selects.
    /// </summary>
    public abstract class SqlExpression
    {
    }

    /// <summary>
    /// A table column as a selected expression.
    /// </summary>
    public class ColumnExpression : SqlExpression
    {
        /// <summary>
        /// Name of the column in its table.
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// The table the column belongs to.
        /// </summary>
        public Table Table { get; set; }
    }

    /// <summary>
    /// A value a query's filter refers to as "?Name".
    /// </summary>
    public class QueryParameter
    {
        /// <summary>
        /// Creates a parameter with the given name, type and value.
        /// </summary>
        public QueryParameter(string name, Type type, object value)
        {
            this.Name = name;
            this.Type = type;
            this.Value = value;
        }

        /// <summary>
        /// Name of the parameter.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of the value.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// The value.
        /// </summary>
        public object Value { get; set; }
    }

    /// <summary>
    /// The parameters of a query.
    /// </summary>
    public class QueryParameterCollection : Collection<QueryParameter>
    {
        /// <summary>
        /// Adds the given parameters in order.
        /// </summary>
        public void AddRange(IEnumerable<QueryParameter> parameters)
        {
            foreach (QueryParameter parameter in parameters)
            {
                this.Add(parameter);
            }
        }
    }
}

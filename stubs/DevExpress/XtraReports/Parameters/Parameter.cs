// Stand-in for the DevExpress reporting library (Parameter, ParameterCollection of
// DevExpress.XtraReports.Parameters), which no package registry here serves. A parameter keeps
// its definition and value; no prompt is shown.
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using DevExpress.XtraReports.UI;

namespace DevExpress.XtraReports.Parameters
{
    /// <summary>
    /// A report parameter, referred to as "?Name" in filter strings.
    /// </summary>
    public class Parameter
    {
        /// <summary>
        /// Creates a visible, single-valued string parameter.
        /// </summary>
        public Parameter()
        {
            this.Type = typeof(string);
            this.Visible = true;
        }

        /// <summary>
        /// Name of the parameter.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of the parameter's value.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Current value; an array of <see cref="Type" /> when <see cref="MultiValue" /> is set.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Text shown to users for the parameter.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Whether the parameter takes several values.
        /// </summary>
        public bool MultiValue { get; set; }

        /// <summary>
        /// Whether users are asked for the parameter.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Writes the parameter as a layout element.
        /// </summary>
        internal XElement WriteLayout()
        {
            XElement element = new XElement("Parameter");
            element.SetAttributeValue("Name", this.Name);
            element.SetAttributeValue("Type", this.Type == null ? null : LayoutWriter.GetTypeName(this.Type));
            element.SetAttributeValue("Description", this.Description);
            element.SetAttributeValue("MultiValue", this.MultiValue);
            element.SetAttributeValue("Visible", this.Visible);
            LayoutWriter.WriteValue(element, this.Value);
            return element;
        }

        /// <summary>
        /// Reads a parameter from a layout element; its value only when <paramref name="loadState" />
        /// is set.
        /// </summary>
        internal static Parameter ReadLayout(XElement element, bool loadState)
        {
            Parameter parameter = new Parameter
            {
                Name = (string)element.Attribute("Name"),
                Type = LayoutReader.FindType((string)element.Attribute("Type")),
                Description = (string)element.Attribute("Description"),
                MultiValue = (bool?)element.Attribute("MultiValue") ?? false,
                Visible = (bool?)element.Attribute("Visible") ?? true
            };
            if (loadState)
            {
                parameter.Value = LayoutReader.ReadValue(element, parameter.Type);
            }
            return parameter;
        }
    }

    /// <summary>
    /// The parameters of a report.
    /// </summary>
    public class ParameterCollection : Collection<Parameter>
    {
    }
}

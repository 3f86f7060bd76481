// Stand-in for the DevExpress reporting library: the layout XML format of this stand-in (not the
// library's own format), written by XtraReport.SaveLayoutToXml and read by XtraReport.FromStream.
//
// <XtraReport ControlType="type, assembly" Name=".." DisplayName=".." Height=".."
//             DataSource="#Ref-0" DataMember="query" FilterString="[COL] = ?id">
//   <Controls>                        bands, in order; nested the same way for detail report bands
//     <Item ControlType="DevExpress.XtraReports.UI.DetailBand, TrackIt.Stubs" Name=".." Height="100" />
//   </Controls>
//   <Parameters><Parameter Name="id" Type="System.Int32" Description=".." MultiValue="false"
//                          Visible="true" Value="5" /></Parameters>
//   <CalculatedFields><CalculatedField DataSource="#Ref-0" DataMember="query" /></CalculatedFields>
//   <ComponentStorage>                data sources, each written once and referred to as #Ref-n
//     <Component Ref="0" Type="type, assembly" Name="..">
//       <Queries><Query Type=".." Name=".." FilterString=".."><Tables>..</Tables><Columns>..</Columns>
//                <Parameters>..</Parameters></Query></Queries>
//       <ResultSchema><View Name="query"><Field Name="column" /></View></ResultSchema>
//     </Component>
//   </ComponentStorage>
// </XtraReport>
//
// Values are written in the invariant culture (dates round-trip); several values as <Value> children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DataAccess.Sql;

namespace DevExpress.XtraReports.UI
{
    /// <summary>
    /// Writes a report as a layout element, gathering the data sources it refers to so that each is
    /// written once.
    /// </summary>
    internal sealed class LayoutWriter
    {
        private readonly List<object> components = new List<object>();

        /// <summary>
        /// The data sources referred to so far; a reference "#Ref-n" is the n-th.
        /// </summary>
        public IList<object> Components
        {
            get { return this.components; }
        }

        /// <summary>
        /// Name of a type as the layout stores it: the full name, followed by the assembly name
        /// unless the type is in the core library.
        /// </summary>
        public static string GetTypeName(Type type)
        {
            return type.Assembly == typeof(object).Assembly ? type.FullName : type.FullName + ", " + type.Assembly.GetName().Name;
        }

        /// <summary>
        /// Stores a value on the element: one value as a Value attribute, several as Value children.
        /// </summary>
        public static void WriteValue(XElement element, object value)
        {
            if (value is IEnumerable values && !(value is string))
            {
                foreach (object item in values)
                {
                    element.Add(new XElement("Value", FormatValue(item)));
                }
            }
            else
            {
                element.SetAttributeValue("Value", FormatValue(value));
            }
        }

        /// <summary>
        /// Returns the reference "#Ref-n" of a data source, or null for none.
        /// </summary>
        public string GetReference(object component)
        {
            if (component == null)
            {
                return null;
            }
            int index = this.components.FindIndex(item => ReferenceEquals(item, component));
            if (index < 0)
            {
                index = this.components.Count;
                this.components.Add(component);
            }
            return "#Ref-" + index.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the report, then the data sources it referred to.
        /// </summary>
        public XElement WriteReport(XtraReport report)
        {
            XElement root = new XElement("XtraReport");
            report.WriteLayout(root, this);
            if (this.components.Count > 0)
            {
                XElement storage = new XElement("ComponentStorage");
                for (int i = 0; i < this.components.Count; i++)
                {
                    XElement element = new XElement("Component",
                        new XAttribute("Ref", i),
                        new XAttribute("Type", GetTypeName(this.components[i].GetType())));
                    (this.components[i] as SqlDataSource)?.WriteLayout(element);
                    storage.Add(element);
                }
                root.Add(storage);
            }
            return root;
        }

        /// <summary>
        /// Writes a child control as an Item element.
        /// </summary>
        public XElement WriteControl(XRControl control)
        {
            XElement element = new XElement("Item");
            control.WriteLayout(element, this);
            return element;
        }

        private static string FormatValue(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case DateTime date:
                    return date.ToString("o", CultureInfo.InvariantCulture);
                case double number:
                    return number.ToString("R", CultureInfo.InvariantCulture);
                case float number:
                    return number.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable formattable:
                    return formattable.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }
    }

    /// <summary>
    /// Reads a layout element back: creates controls and data sources from the types it names.
    /// </summary>
    internal sealed class LayoutReader
    {
        private readonly Dictionary<string, XElement> componentElements = new Dictionary<string, XElement>();
        private readonly Dictionary<string, object> components = new Dictionary<string, object>();
        private readonly IList<object> knownComponents;

        /// <summary>
        /// Creates a reader for the given layout.
        /// </summary>
        /// <param name="root">The report element.</param>
        /// <param name="knownComponents">
        /// Data sources to use for the references instead of creating new ones (when copying a
        /// report), or null.
        /// </param>
        /// <param name="loadState">Whether parameter values are restored.</param>
        public LayoutReader(XElement root, IList<object> knownComponents, bool loadState)
        {
            this.knownComponents = knownComponents;
            this.LoadState = loadState;
            foreach (XElement element in root.Elements("ComponentStorage").Elements("Component"))
            {
                this.componentElements["#Ref-" + (string)element.Attribute("Ref")] = element;
            }
        }

        /// <summary>
        /// Whether parameter values are restored.
        /// </summary>
        public bool LoadState { get; }

        /// <summary>
        /// Finds a type by the name the layout stores, also among the assemblies already loaded.
        /// </summary>
        public static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            Type type = Type.GetType(name, false);
            if (type != null)
            {
                return type;
            }
            string fullName = name.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(fullName, false))
                .FirstOrDefault(found => found != null);
        }

        /// <summary>
        /// Reads a value stored by <see cref="LayoutWriter.WriteValue" /> as the given type.
        /// </summary>
        public static object ReadValue(XElement element, Type type)
        {
            List<XElement> values = element.Elements("Value").ToList();
            if (values.Count > 0)
            {
                Array array = Array.CreateInstance(type ?? typeof(object), values.Count);
                for (int i = 0; i < values.Count; i++)
                {
                    array.SetValue(ParseValue(values[i].Value, type), i);
                }
                return array;
            }
            return ParseValue((string)element.Attribute("Value"), type);
        }

        /// <summary>
        /// Returns the data source a reference "#Ref-n" names, creating it on first use.
        /// </summary>
        public object Resolve(string reference)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return null;
            }
            if (this.components.TryGetValue(reference, out object component))
            {
                return component;
            }
            if (this.knownComponents != null)
            {
                component = this.knownComponents[int.Parse(reference.Substring("#Ref-".Length), CultureInfo.InvariantCulture)];
            }
            else if (this.componentElements.TryGetValue(reference, out XElement element))
            {
                component = this.CreateComponent(element);
            }
            this.components[reference] = component;
            return component;
        }

        /// <summary>
        /// Creates a control of the type an Item element names (a plain <see cref="XRControl" />
        /// when the type is unknown) and reads it.
        /// </summary>
        public XRControl ReadControl(XElement element)
        {
            Type type = FindType((string)element.Attribute("ControlType"));
            XRControl control = type != null && typeof(XRControl).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null
                ? (XRControl)Activator.CreateInstance(type)
                : new XRControl();
            control.ReadLayout(element, this);
            return control;
        }

        private object CreateComponent(XElement element)
        {
            Type type = FindType((string)element.Attribute("Type"));
            object component = null;
            if (type != null && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
            {
                component = Activator.CreateInstance(type);
            }
            else if (element.Element("Queries") != null)
            {
                component = new SqlDataSource();
            }
            (component as SqlDataSource)?.ReadLayout(element);
            return component;
        }

        private static object ParseValue(string text, Type type)
        {
            if (text == null)
            {
                return null;
            }
            type = type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
            if (type == null || type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(Guid))
            {
                return new Guid(text);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}

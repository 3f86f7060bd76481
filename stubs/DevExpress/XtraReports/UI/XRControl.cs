// Stand-in for the DevExpress reporting library (XRControl, XRControlCollection of
// DevExpress.XtraReports.UI), which no package registry here serves. It holds a layout and saves
// and loads it as XML; it renders nothing.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace DevExpress.XtraReports.UI
{
    /// <summary>
    /// A report element with a name and child elements. Bands and reports are controls too, so a
    /// report's bands are its controls.
    /// </summary>
    public class XRControl : Component
    {
        /// <summary>
        /// Creates a control with no children.
        /// </summary>
        public XRControl()
            : this(new XRControlCollection())
        {
        }

        /// <summary>
        /// Creates a control whose children are held in the given collection.
        /// </summary>
        internal XRControl(XRControlCollection controls)
        {
            this.Controls = controls;
        }

        /// <summary>
        /// Name of the control in the layout.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Child controls; for a report or a detail report band these are its bands.
        /// </summary>
        public XRControlCollection Controls { get; }

        /// <summary>
        /// Writes the control's type, name and children to the given layout element.
        /// </summary>
        internal virtual void WriteLayout(XElement element, LayoutWriter writer)
        {
            element.SetAttributeValue("ControlType", LayoutWriter.GetTypeName(this.GetType()));
            element.SetAttributeValue("Name", this.Name);
            if (this.Controls.Count > 0)
            {
                element.Add(new XElement("Controls", this.Controls.Select(control => writer.WriteControl(control))));
            }
        }

        /// <summary>
        /// Replaces the control's name and children with those of the given layout element.
        /// </summary>
        internal virtual void ReadLayout(XElement element, LayoutReader reader)
        {
            this.Name = (string)element.Attribute("Name");
            this.Controls.Clear();
            XElement controls = element.Element("Controls");
            if (controls != null)
            {
                foreach (XElement item in controls.Elements("Item"))
                {
                    this.Controls.Add(reader.ReadControl(item));
                }
            }
        }
    }

    /// <summary>
    /// The child controls of a control.
    /// </summary>
    public class XRControlCollection : Collection<XRControl>
    {
    }
}

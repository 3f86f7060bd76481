using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// Base of a section of an XML configuration; sections are read with the XmlSerializer.
    /// </summary>
    public class XmlConfigurationDataHandler
    {
    }

    /// <summary>
    /// The XML configuration of a component: the file "&lt;ComponentNamespace&gt;.xml" shipped
    /// beside the application, whose root holds one element per section.
    /// </summary>
    public abstract class XmlConfigurationProvider
    {
        private static readonly ConcurrentDictionary<Type, XmlConfigurationProvider> Instances = new ConcurrentDictionary<Type, XmlConfigurationProvider>();
        private static readonly ConcurrentDictionary<Tuple<Type, string>, XmlSerializer> Serializers = new ConcurrentDictionary<Tuple<Type, string>, XmlSerializer>();
        private XDocument document;

        protected abstract string ComponentNamespace { get; }

        /// <summary>
        /// The one provider of type T.
        /// </summary>
        public static T GetInstance<T>() where T : XmlConfigurationProvider, new()
        {
            return (T)Instances.GetOrAdd(typeof(T), type => new T());
        }

        /// <summary>
        /// A fresh copy of the section of that name, or null when the file has none.
        /// </summary>
        protected T GetConfiguration<T>(string sectionName) where T : XmlConfigurationDataHandler
        {
            if (this.document == null)
                this.document = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, this.ComponentNamespace + ".xml"));
            var section = this.document.Root.Elements(sectionName).FirstOrDefault();
            if (section == null)
                return null;
            var serializer = Serializers.GetOrAdd(Tuple.Create(typeof(T), sectionName), key => new XmlSerializer(typeof(T), new XmlRootAttribute(sectionName)));
            using (var reader = section.CreateReader())
                return (T)serializer.Deserialize(reader);
        }
    }
}

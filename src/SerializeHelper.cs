/*
 * Turns objects into XML text and back with XmlSerializer, but only for types marked
 * [Serializable]. Other types give an empty string or default(T). Output has no XML declaration
 * and no namespace declarations, and one static lock serializes every call to either method.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace TrackIt.Core.BLL
{
    public static class SerializeHelper
    {
        /// <summary>
        /// Shared by both methods, so only one serialization or deserialization runs at a time
        /// across all threads.
        /// </summary>
        static object _lock = new object();
        public static string GetXmlFromObject<T>(T objToSerialize)
        {
            string xmlObj = string.Empty;

            lock (_lock)
            {
                // Checks the static type T, not the runtime type of the argument passed in.
                if (Attribute.IsDefined(typeof(T), typeof(SerializableAttribute)))
                {
                    var xmlserializer = new XmlSerializer(typeof(T));
                    // Mapping the single empty prefix stops xsi and xsd namespace declarations
                    // from being written on the root element.
                    var emptyNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
                    var settings = new XmlWriterSettings();
                    settings.OmitXmlDeclaration = true;

                    using (var stringWriter = new StringWriter())
                    {
                        using (var writer = XmlWriter.Create(stringWriter, settings))
                        {
                            xmlserializer.Serialize(writer, objToSerialize, emptyNamespaces);
                            xmlObj = stringWriter.ToString();
                        }
                    }
                }
            }
            return xmlObj;
        }

        public static T GetObjectFromXml<T>(string Xml)
        {
            T t;
            t = default(T);

            lock (_lock)
            {
                // A type without [Serializable] is not parsed at all, and t keeps default(T).
                if (Attribute.IsDefined(typeof(T), typeof(SerializableAttribute)))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    using (var reader = new StringReader(Xml))
                    {
                        t = (T)serializer.Deserialize(reader);
                    }
                }
            }
            return t;
        }
    }
}

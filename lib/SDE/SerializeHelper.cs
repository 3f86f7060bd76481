using System;
using System.IO;
using System.Xml.Serialization;

namespace SDE
{
    public static class SerializeHelper
    {
        /// <summary>
        /// The object of that type the XML holds.
        /// </summary>
        public static object DeserializeObject(string xml, Type type)
        {
            using (var reader = new StringReader(xml))
                return new XmlSerializer(type).Deserialize(reader);
        }
    }
}

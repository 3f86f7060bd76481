using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TrackIt.Core.BLL.Administration.Inventory.Bcm
{

    /// <summary>
    /// Dynamic JsonIgnore
    /// </summary>
    /// <seealso cref="Newtonsoft.Json.Serialization.DefaultContractResolver" />
    public class DynamicIgnoreProperty : DefaultContractResolver
    {
        private readonly string _propertyNameToExclude;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicIgnoreProperty"/> class.
        /// </summary>
        /// <param name="propertyNameToExclude">The property name to exclude.</param>
        public DynamicIgnoreProperty(string propertyNameToExclude)
        {
            _propertyNameToExclude = propertyNameToExclude;
        }

        /// <summary>
        /// Creates the properties.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="memberSerialization">The member serialization.</param>
        /// <returns></returns>
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            // Compares case-insensitively against the JSON name after attribute renames. For
            // example, "lastaudit" drops LastUpdate from CmdbImportVDBDeviceInfo. A null name
            // removes nothing.
            return base.CreateProperties(type, memberSerialization)
                   .Where(p => string.Compare(p.PropertyName, _propertyNameToExclude, true) != 0)
                   .ToList();
        }
    }

    /// <summary>
    /// Dynamic change PropertyName
    /// </summary>
    /// <seealso cref="Newtonsoft.Json.Serialization.DefaultContractResolver" />
    public class DynamicChangePropertyName : DefaultContractResolver
    {
        private string _valuePropertyName;
        private string _totalPropertyName;
        private string _errorCodePropertyName;
        private string _propertyNameToExclude = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicChangePropertyName" /> class.
        /// </summary>
        /// <param name="valuePropertyName">The property value name to rename.</param>        
        /// <param name="totalPropertyName">Name of the total property.</param>
        /// <param name="errorCodePropertyName">Name of the error code property.</param>
        public DynamicChangePropertyName(string valuePropertyName, string totalPropertyName = "total", string errorCodePropertyName = "errorCode")
        {
            // Only the value name is required. Total and ErrorCode default to "total" and
            // "errorCode".
            _valuePropertyName = valuePropertyName;
            _totalPropertyName = totalPropertyName;
            _errorCodePropertyName = errorCodePropertyName;
        }

        /// <summary>
        /// Creates the properties.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="memberSerialization">The member serialization.</param>
        /// <returns></returns>
        protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
        {
            IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization);

            foreach (JsonProperty prop in properties)
            {
                // Exact, case-sensitive match on the member names of Result<T>. It applies to any
                // type that has members with these names. For example, "devices" maps Values to
                // "devices".
                if (prop.PropertyName.Equals("Values"))
                    prop.PropertyName = _valuePropertyName;
                else if (prop.PropertyName.Equals("Total"))
                    prop.PropertyName = _totalPropertyName;
                else if (prop.PropertyName.Equals("ErrorCode"))
                    prop.PropertyName = _errorCodePropertyName;
            }

            return properties;
        }
    }
}

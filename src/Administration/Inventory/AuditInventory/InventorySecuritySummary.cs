/*
 * Fetches one device's security summary from "device/{id}/inventory/security/summary" through
 * IDiscoveryBase, or returns null when no discovery client was given. The response maps the
 * "IAntiMalware" and "IFirewall" arrays plus an ErrorCode. Both arrays start with one blank entry,
 * so a response that omits either key still yields one element.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AuditInventory
{
    public class InventorySecuritySummary
    {
        /// <summary>
        /// Set only by the constructor; a null client makes GetInventorySecuritySummary return null
        /// without sending.
        /// </summary>
        IDiscoveryBase objDiscoveryBase = null;
        internal InventorySecuritySummary(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }
        internal WebResponse<SecurityObject> GetInventorySecuritySummary(int dorvimexAssetId)
        {
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<SecurityObject>(string.Format("device/{0}/inventory/security/summary", dorvimexAssetId), WebRequestType.GET, "");
            }
            return null;
        }

        public class SecurityObject
        {
            /// <summary>
            /// Json.NET replaces this array when the key is present and leaves the one-element
            /// initializer when the key is absent; an explicit JSON null sets it to null.
            /// </summary>
            [JsonProperty(PropertyName = "IAntiMalware")]
            public Iantimalware[] AntiMalware { get; set; } = new[] { new Iantimalware() };

            /// <summary>
            /// DefaultValueAttribute does not assign a value, so emptyRow starts null; only
            /// serializer settings that consult the attribute use the "".
            /// </summary>
            [DefaultValue("")]
            public object emptyRow { get; set; }

            [JsonProperty(PropertyName = "IFirewall")]
            public Ifirewall[] Firewall { get; set; } = new[] { new Ifirewall() };

            public int ErrorCode { get; set; }
        }

        public class Keywordtranslation
        {
            public string Name { get; set; }

            public string Vendor { get; set; }

            public string ProductVersion { get; set; }

            public string RealTimeProtection { get; set; }

            public string Status { get; set; }

            public string Type { get; set; }

            public string Path { get; set; }

            public string Remark { get; set; }

            public string IAntiMalware { get; set; }

            public string IFirewall { get; set; }

            public string SharedResources { get; set; }
        }

        public class Iantimalware
        {
            /// <summary>
            /// As with emptyRow, these strings start null, and [DefaultValue("")] matters only to
            /// serializer settings that read it.
            /// </summary>
            [DefaultValue("")]
            public string Name { get; set; }

            [DefaultValue("")]
            public string Vendor { get; set; }

            [DefaultValue("")]
            public string ProductVersion { get; set; }

            [DefaultValue("")]
            public string RealTimeProtection { get; set; }
        }

        public class Ifirewall
        {
            [DefaultValue("")]
            public string Name { get; set; }

            [DefaultValue("")]
            public string Vendor { get; set; }

            [DefaultValue("")]
            public string ProductVersion { get; set; }

            [DefaultValue("")]
            public string Status { get; set; }
        }

        public class Sharedresource
        {
            public string Type { get; set; }

            public string Path { get; set; }

            public string Remark { get; set; }
        }

        public class SummaryInstance
        {
            public string Attribute { get; set; }

            public string Instance1 { get; set; }

            public string Instance2 { get; set; }

            public string Instance3 { get; set; }

            public string Instance4 { get; set; }
        }
    }
}

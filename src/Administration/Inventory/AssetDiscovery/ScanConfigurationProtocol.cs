using System.Collections.Generic;
using Newtonsoft.Json;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    /// <summary>
    /// Holds a protocol assignment as the API returns it. GetProtocolAttrs turns it into the
    /// ProtocolAttrs body for saving, parsing AdminLogin text into credential entries.
    /// </summary>
    public class ScanConfigurationProtocol
    {
        public int AssignId { get; set; }

        public bool IsActive { get; set; }
        
        public string EnumValue { get; set; }
       
        public string AdminLogin { get; set; }

        /// <summary>
        /// JsonIgnore keeps this property out of the JSON.
        /// </summary>
        [JsonIgnore]
        public ProtocolAttrs ProtocolsAttrs { get; set; }

        public ProtocolAttrs GetProtocolAttrs()
        {
           return new ProtocolAttrs
            {
                activated = IsActive,
                credentials = GetCredentialAttrs()
            };
        }

        /// <summary>
        /// Splits AdminLogin on ';', trims each entry and splits it at the last ':'. Entries with
        /// no colon, or a colon at position 0, are dropped. For example, "admin:p:w; guest; :x;
        /// root:" gives login "admin:p" with password "w", and login "root" with an empty password.
        /// An empty or null AdminLogin gives an empty list.
        /// </summary>
        private List<CredentialAttrs> GetCredentialAttrs()
        {
            List<CredentialAttrs> credentialAttrs = new List<CredentialAttrs>();
            if (!string.IsNullOrEmpty(AdminLogin))
            {
                var credentials = AdminLogin.Trim().Split(new char[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (credentials.Length > 0)
                {
                    foreach (string credential in credentials)
                    {
                        string trimmedCredential = credential.Trim();
                        int index = trimmedCredential.LastIndexOf(':');
                        if (index > 0)
                        {
                            string[] loginAndPassword = new string[] { trimmedCredential.Substring(0, index), trimmedCredential.Substring(index + 1) };
                            if (loginAndPassword.Length > 0)
                            {
                                credentialAttrs.Add(new CredentialAttrs
                                {
                                    login = loginAndPassword[0],
                                    password = loginAndPassword.Length > 1 ? loginAndPassword[1] : string.Empty,
                                });
                            }
                        }
                    }
                }
            }

            return credentialAttrs;
        }
    }
}

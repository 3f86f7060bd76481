/*
 * Data shapes for accounts: AccountAttr holds one account's fields, and AccountResponse pairs an
 * account with the errorCode and actionName that AddNewAccount deserializes.
 */
using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AgentRollout
{
    public class AccountAttr
    {
        public string name { get; set; }
        public string domain { get; set; }
        public string login { get; set; }
        public string password { get; set; }
        public string notes { get; set; }
        public int accountCredentialId { get; set; }
    }

    public class AccountResponse
    {
        public AccountAttr account { get; set; }

        public int errorCode { get; set; }

        public string actionName { get; set; }
    }

}

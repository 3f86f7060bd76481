/*
 * Sends account list, add, delete and edit requests for agent rollout to a web API through the
 * IDiscoveryBase passed to the constructor. Each method builds a relative URL and an HTTP verb,
 * serializes the AccountAttr body where there is one, and returns the typed WebResponse. Every
 * method returns null when the constructor was given a null IDiscoveryBase. GetAccount builds on
 * GetAccounts and searches its result in memory instead of making a request by id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.AgentRollout
{
    internal class Account
    {
        readonly IDiscoveryBase objDiscoveryBase;
        public Account(IDiscoveryBase discovery) => objDiscoveryBase = discovery;
        internal WebResponse<Result<List<AccountAttr>>> GetAccounts()
        {
            if (objDiscoveryBase != null)
            {
                // The query sorts accounts by name ascending and passes count=100. GetAccount
                // searches only the list this call returns.
                return objDiscoveryBase.SendWebRequest<Result<List<AccountAttr>>>("account?brief=false&sort=name&asc=true&count=100",
                   WebRequestType.GET, "", new JsonSerializerSettings
                   {
                       ContractResolver = new DynamicChangePropertyName("accounts", "total", "errorCode")
                   });
            }

            return null;
        }

        /// <summary>
        /// Linear scan that returns the first account whose accountCredentialId matches, or null if
        /// none does.
        /// </summary>
        internal AccountAttr GetAccount(int AccountCredentialId)
        {
            var accounts = GetAccounts().Result.Values;

            for (int i = 0; i < accounts.Count; i++)
            {
                var accountAttr = accounts[i];
                if (accountAttr.accountCredentialId == AccountCredentialId)
                {
                    return accountAttr;
                }
            }

            return null;
        }
        internal WebResponse<AccountResponse> AddNewAccount(AccountAttr account)
        {
            // The resolver is built around accountCredentialId, the one AccountAttr field that is
            // not part of this request's URL.
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
            {
                ContractResolver = new DynamicIgnoreProperty("accountCredentialId")
            };
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<AccountResponse>("account", WebRequestType.PUT, JsonConvert.SerializeObject(account, jsonSerializerSettings));
            }
            return null;
        }

        internal WebResponse<Result<OperationResult>> DeleteAccount(AccountAttr account)
        {
            if (objDiscoveryBase != null)
            {
                // The account's id goes in the path and the body is empty, so only
                // accountCredentialId of the argument is read.
                return objDiscoveryBase.SendWebRequest<Result<OperationResult>>(string.Format("account/{0}", account.accountCredentialId), WebRequestType.DELETE, "");
            }

            return null;
        }

        internal WebResponse<Result<OperationResult>> EditAccount(int accountCredentialId, AccountAttr account)
        {
            // NullValueHandling.Ignore leaves null properties out of the body. A partly filled
            // AccountAttr therefore sends only the fields that are set. The id travels in the URL.
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
            { NullValueHandling = NullValueHandling.Ignore, ContractResolver = new DynamicIgnoreProperty("accountCredentialId") };

            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<Result<OperationResult>>(string.Format("account/{0}/attrs", accountCredentialId),
                    WebRequestType.PUT, JsonConvert.SerializeObject(account, jsonSerializerSettings));
            }

            return null;
        }
    }
}

/*
 * Manages the discovery accounts used for Windows agent rollout. It converts between a form model,
 * where login and domain share one "domain\login" string, and the AccountAttr records that the
 * Account service returns. GetAccounts lists only accounts tied to credentials of the Windows
 * rollout configuration, with passwords blanked. AddNewAccount creates the account and then
 * assigns it to rollout, while DeleteAccount removes it from rollout before deleting it. Add and
 * edit replace the service message with a localized string for duplicate-name and domain-length
 * errors. Every call goes through the IDiscoveryBase given to the two-argument constructor.
 */
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.BLL.Common;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.AgentRollout
{
    public class DiscoveryAndAgentRolloutAccount : Inventory
    {
        /// <summary>
        /// Discovery client passed to every Account, RolloutConfiguration and AgentRollout this
        /// class creates; only the two-argument constructor sets it, so the one-argument
        /// constructor leaves it null.
        /// </summary>
        private readonly IDiscoveryBase _objDiscoveryBase;

        public DiscoveryAndAgentRolloutAccount(ApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        public DiscoveryAndAgentRolloutAccount(IDiscoveryBase discovery, ApplicationContext applicationContext)
            : this(applicationContext)
        {
            _objDiscoveryBase = discovery;
        }

        /// <summary>
        /// This method will retrieve the account details created in TrackitDiscovery UI
        /// </summary>
        /// <returns>
        /// This method will return the list of all accounts that are created in TrackitDiscovery
        ///</returns>
        public List<DiscoveryAndAgentRolloutAccountAttr> GetAccounts()
        {
            // Stays null unless at least one matching account is found, so callers get null, not
            // an empty list, when nothing matches or any lookup step fails.
            List<DiscoveryAndAgentRolloutAccountAttr> accounts = null;
            using (AgentRollout agentRolloutObj = new AgentRollout(_objDiscoveryBase, ApplicationContext))
            {
                Account objAccount = new Account(_objDiscoveryBase);
                WebResponse<Result<List<AccountAttr>>> response = objAccount.GetAccounts();
                if (response.errorCode == InventoryErrorCode.Success)
                {
                    if (response != null && response.Result != null)
                    {
                        RolloutConfiguration rolloutConfigurationObj = new RolloutConfiguration(_objDiscoveryBase);
                        // Only the Windows rollout configuration is read, so accounts assigned
                        // only to other rollout types are left out of the result.
                        RolloutServerConfigurationAssignmentAttr rolloutServerConfig= rolloutConfigurationObj.GetRolloutConfiguration(AgentRolloutType.WINDOWS);

                        if (rolloutServerConfig != null)
                        {
                            int rolloutId = rolloutServerConfig.id;
                            // The configuration's id selects which assigned credentials are
                            // fetched; their AssignId values are what the account list is filtered
                            // against.
                            var accountsResponse = rolloutConfigurationObj.GetRolloutServerConfigAccountCredentials(rolloutId);
                            if (accountsResponse != null && accountsResponse.errorCode == 0)
                            {
                                var rolloutAccounts = accountsResponse.Result.Values.RolloutAccount;
                               if (rolloutAccounts != null && rolloutAccounts.Length > 0)
                                    {
                                     // Pairs every account with every rollout credential and keeps
                                     // pairs where accountCredentialId equals AssignId; e.g.
                                     // accounts 3, 5 and 8 with AssignIds 5 and 8 yield accounts 5
                                     // and 8, and an account matched by two credentials appears
                                     // twice.
                                     var accountsList = response.Result.Values
                            .SelectMany(account => rolloutAccounts, (account, rolloutCredential) => new { account, rolloutCredential })
                            .Where(c => c.account.accountCredentialId == c.rolloutCredential.AssignId)
                            .Select(c => c.account)
                            .ToList();
                        if (accountsList.Count > 0)
                        {
                            foreach (AccountAttr account in accountsList)
                            {
                                // The password is blanked before conversion so stored passwords
                                // never reach the caller; EditAccount reads an empty password as
                                // "keep the current one".
                                account.password = "";
                                accounts = accounts ?? new List<DiscoveryAndAgentRolloutAccountAttr>();
                                accounts.Add(ConvertFromAccountCredentials(account));
                            }
                        }
                            
                                    }
                            }
                        }
                    }
                }
                else
                {
                    // Logged only when the account list call itself reports an error; failures in
                    // the rollout configuration lookups return null without a log entry.
                    Log.Error("An error occured while fetching rollout accounts. Error from WebAPI:{0}", response.ErrorMsg);
                }
                return accounts;
            }
        }

        /// <summary>
        /// This method will add an account to TrackitDiscovery
        /// </summary>
        /// <param name="DiscoveryandAgentRolloutAccount">This parameter has the account details</param>
        /// <returns>This method will return an WebResponse with details of the account info added in bcm_app</returns>
        public WebResponse<AccountResponse> AddNewAccount(DiscoveryAndAgentRolloutAccountAttr DiscoveryandAgentRolloutAccount)
        {
            Account objAccountAdd = new Account(_objDiscoveryBase);
            RolloutConfiguration rolloutConfigurationObj = new RolloutConfiguration(_objDiscoveryBase);
            // Stops with an InventoryException before any account is created when no rollout
            // configuration exists, because the new account could not be assigned to rollout.
            if (!rolloutConfigurationObj.CheckIfRolloutConfigurationsPresent())
            {
                throw new InventoryException(InventoryErrorCode.IncorrectBCMConfigurationImport);
            }
            AccountAttr account = ConvertToAccountCredentials(DiscoveryandAgentRolloutAccount);
            WebResponse<AccountResponse> accountResponse = objAccountAdd.AddNewAccount(account);
            // Success is judged by an empty ErrorMsg, not by errorCode.
            if (string.IsNullOrEmpty(accountResponse.ErrorMsg))
            {
                using (AgentRollout agentRolloutObj = new AgentRollout(_objDiscoveryBase, ApplicationContext))
                {
                    // The id from the add response is assigned to rollout, and only this second
                    // step's errorCode and message are returned. If assignment fails, the account
                    // still exists in the Account service.
                    WebResponse<AccountCredentialDetails> outputDiscovery =
                        agentRolloutObj.SetAccountCredentialsToRollout(accountResponse.Result.account.accountCredentialId);
                    WebResponse<AccountResponse> outputOpernation =
                        new WebResponse<AccountResponse>
                        {
                            errorCode = outputDiscovery.errorCode,
                            ErrorMsg = outputDiscovery.ErrorMsg,
                            Result = null
                        };
                    return outputOpernation;
                }
            }
            else
            {
                Log.Error("An error occured while adding rollout accounts. Error from WebAPI:{0}", accountResponse.ErrorMsg);
                string errorMessage = accountResponse.ErrorMsg;
                // Only these two codes get localized text; any other code passes the service's own
                // message through.
                if (accountResponse.errorCode == InventoryErrorCode.BCMAccountDuplicateName)
                {
                    errorMessage = ApplicationContext.ResourceManager.GetLocalizedString((int)Resource.SDE_6846);
                }
                else if (accountResponse.errorCode == InventoryErrorCode.AccountDomainLengthLimitExceeded)
                {
                    errorMessage = ApplicationContext.ResourceManager.GetLocalizedString((int)Resource.SDE_6847);
                }
                return new WebResponse<AccountResponse>
                {
                    errorCode = accountResponse.errorCode,
                    ErrorMsg = errorMessage,
                    Result = null
                };
            }
        }

        /// <summary>
        /// This method will edit the account details in TrackitDiscovery
        /// </summary>
        /// <param name="DiscoveryandAgentRolloutAccount">This parameter has the account details</param>
        /// <returns>This method will return an WebResponse with the account details updated in TrackitDiscovery</returns>
        public WebResponse<Result<OperationResult>> EditAccount(DiscoveryAndAgentRolloutAccountAttr DiscoveryandAgentRolloutAccount)
        {
            Account objAccountEdit = new Account(_objDiscoveryBase);
            
            AccountAttr account = ConvertToAccountCredentials(DiscoveryandAgentRolloutAccount);
            // An empty or null password means "unchanged": the stored one is fetched by id and
            // resent so the edit does not overwrite it with blank.
            if(string.IsNullOrEmpty(account.password))
            {
                AccountAttr tempAccount =  objAccountEdit.GetAccount(account.accountCredentialId);
                account.password = tempAccount.password;  
            }
              WebResponse<Result<OperationResult>> edit =
                  objAccountEdit.EditAccount(account.accountCredentialId, account);    
            string errorMessage = edit.ErrorMsg;
            // The error message is mapped only when the service reported one; on success errorCode
            // and an empty message pass through.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                if (edit.errorCode == InventoryErrorCode.BCMAccountDuplicateName)
                {
                    errorMessage = ApplicationContext.ResourceManager.GetLocalizedString((int)Resource.SDE_6846);
                }
                else if (edit.errorCode == InventoryErrorCode.AccountDomainLengthLimitExceeded)
                {
                    errorMessage = ApplicationContext.ResourceManager.GetLocalizedString((int)Resource.SDE_6847);
                }
            }
            // Result is always null, so callers learn the outcome only from errorCode and
            // ErrorMsg.
            return new WebResponse<Result<OperationResult>>
            {
                errorCode = edit.errorCode,
                ErrorMsg = errorMessage,
                Result = null
            };
        }

        /// <summary>
        /// This method will delete the account from TrackitDiscovery
        /// </summary>
        /// <param name="DiscoveryandAgentRolloutAccount">This parameter has the account details</param>
        /// <returns>This method will return an WebResponse with the result of the account deletion in TrackitDiscovery</returns>
        public WebResponse<Result<OperationResult>> DeleteAccount(DiscoveryAndAgentRolloutAccountAttr DiscoveryandAgentRolloutAccount)
        {
            Account objAccountDelete = new Account(_objDiscoveryBase);
            AccountAttr account = ConvertToAccountCredentials(DiscoveryandAgentRolloutAccount);
            using (AgentRollout agentRolloutObj = new AgentRollout(_objDiscoveryBase, ApplicationContext))
            {
                RolloutConfiguration rolloutConfigurationObj = new RolloutConfiguration(_objDiscoveryBase);
                // Same guard as AddNewAccount: nothing is removed when no rollout configuration
                // exists.
                if (!rolloutConfigurationObj.CheckIfRolloutConfigurationsPresent())
                {
                    throw new InventoryException(InventoryErrorCode.IncorrectBCMConfigurationImport);
                }
                // Removal from rollout comes first. If it reports an error, the account is kept
                // and that response is returned unchanged.
                WebResponse<Result<OperationResult>> outputDiscovery =
                         agentRolloutObj.DeleteAccountCredentialsFromRollout(account);
                if(!string.IsNullOrEmpty(outputDiscovery.ErrorMsg))
                {
                    return outputDiscovery;
                }
            }
            WebResponse<Result<OperationResult>> output = objAccountDelete.DeleteAccount(account);
            // A failed delete is logged but its response is still returned to the caller.
            if (output.errorCode != 0)
            {
                Log.Error("An error occured while deleting rollout accounts. Error from WebAPI:{0}", output.ErrorMsg);
            }
            return output;
        }

        /// <summary>
        /// This method will form the parameters for the Account operations that are to be executed
        /// </summary>
        /// <param name="DiscoveryandAgentRolloutAccount">This parameter has the account details</param>
        /// <returns>This method will return the AccountAttr</returns>
        public AccountAttr ConvertToAccountCredentials(DiscoveryAndAgentRolloutAccountAttr DiscoveryandAgentRolloutAccount)
        {
            AccountAttr account = new AccountAttr();
            string[] LoginandDomain = DiscoveryandAgentRolloutAccount.Login.Split(new char[] { '\\' });
            if (LoginandDomain.Length > 1)
            {
                account.domain = LoginandDomain[0];
                account.login = LoginandDomain[1];
            }
            else
            {
                account.domain = null;
                account.login = LoginandDomain[0];
            }
            account.name = DiscoveryandAgentRolloutAccount.Name;
            account.password = DiscoveryandAgentRolloutAccount.Password;
            account.accountCredentialId = DiscoveryandAgentRolloutAccount.AccountCredentialId;
            // Notes are always sent as null, whatever the account held before.
            account.notes = null;
            return account;
        }
        
        /// <summary>
        /// This method will convert the account details returned by the Account operations
        /// </summary>
        /// <param name="account">This parameter has the account details</param>
        /// <returns>This method will return the DiscoveryAndAgentRolloutAccountAttr</returns>
        public static DiscoveryAndAgentRolloutAccountAttr ConvertFromAccountCredentials(AccountAttr account)
        {
            DiscoveryAndAgentRolloutAccountAttr discoveryAndAgentRolloutAccount = new DiscoveryAndAgentRolloutAccountAttr();
            discoveryAndAgentRolloutAccount.Name = account.name;
            discoveryAndAgentRolloutAccount.Login = (string.IsNullOrEmpty(account.domain)) ? account.login : account.domain + "\\" + account.login;
            discoveryAndAgentRolloutAccount.Password = account.password;
            discoveryAndAgentRolloutAccount.AccountCredentialId = account.accountCredentialId;
            return discoveryAndAgentRolloutAccount;
        }
    }
}

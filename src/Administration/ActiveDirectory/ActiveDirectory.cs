/*
 * Checks and opens Active Directory connections. TestConnection validates the credentials against
 * the domain through IsValidConnection. When asked, it also runs the public FetchDeletedUsers to
 * prove the account can read deleted user objects. That method builds a raw LDAP connection with
 * CreateLdapConnection, reads the search base through RetrieveDistinguishedName, and passes both
 * to the private overload that sends the request. GetDirectoryEntry and GetDirectorySearcher build
 * System.DirectoryServices objects for other callers, and nothing is shared between calls.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using TrackIt.Core.Utilities.Common;
using TrackIt.Core.DAL.DataAccess;
using System.DirectoryServices.Protocols;
using System.Net;
using System.Text.RegularExpressions;
using Logging = TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.ActiveDirectory
{
    public static class ActiveDirectory
    {
        /// <summary>
        /// Reports success only when the credentials validate and, if checkDeletePermission is
        /// true, the deleted-user search also succeeds; passing false reports success on validation
        /// alone. Other exception types are logged by the outer catch and leave the result as
        /// constructed.
        /// </summary>
        public static ConnectionResult TestConnection(string userName, string password, string domainName, bool isAnonymousAccessEnable, bool checkDeletePermission = true)
        {           
            Logging.Log.Info(string.Format("Test Active Directory connection starting for {0}...", domainName));
            ConnectionResult connectionResult = new ConnectionResult();
            try
            {
                using (DirectoryEntry directoryEntry = new DirectoryEntry($"LDAP://{domainName}"))
                {
                    // These settings affect only directoryEntry, which binds when
                    // RetrieveDistinguishedName reads its properties; IsValidConnection and the
                    // LDAP connection still receive userName and password.
                    if (!isAnonymousAccessEnable)
                    {
                        directoryEntry.Username = userName;
                        directoryEntry.Password = password;
                    }
                    else
                    {
                        directoryEntry.Username = null;
                        directoryEntry.Password = null;
                    }
                    // If validation fails, the result is returned unchanged.
                    if (IsValidConnection(domainName, userName, password))
                    {
                        try
                        {
                            if (checkDeletePermission)
                            {
                                FetchDeletedUsers(domainName, userName, password, directoryEntry);
                            }
                            connectionResult.ConnectionEstablished = true;
                            connectionResult.ErrorCode = 0;
                        }
                        catch (DirectoryOperationException ex)
                        {
                            connectionResult.ConnectionEstablished = false;
                            // The server's LDAP result code becomes the error code; the private
                            // FetchDeletedUsers rethrows with throw, so its exception type
                            // survives to this catch.
                            connectionResult.ErrorCode = (int)ex.Response.ResultCode;
                            Logging.Log.Error(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Error(ex, ex.Message);
            }
            Logging.Log.Info("Test Active Directory connection successfully completed.");
            return connectionResult;
        }
        /// <summary>
        /// Disposes the connection before returning the already received response; a
        /// DirectoryOperationException from the search reaches the caller.
        /// </summary>
        public static SearchResponse FetchDeletedUsers(string domainName, string userName, string password, DirectoryEntry directoryEntry)
        {
            using (LdapConnection ldpConnection = CreateLdapConnection(domainName, userName, password))
            {
                // Reading the entry's properties binds it with whatever credentials were set on
                // it.
                string distinguishedName = RetrieveDistinguishedName(directoryEntry);
                return FetchDeletedUsers(ldpConnection, distinguishedName);
            }
        }
        /// <summary>
        /// Returns null when ItemPath is empty. The searcher's root is a new entry built with the
        /// given credentials, which the caller disposes with the searcher.
        /// </summary>
        internal static DirectorySearcher GetDirectorySearcher(string userName, string password, string[] attributes, DataValue dataValue)
        {
            Logging.Log.Info("GetDirectorySearcher() started");
            DirectorySearcher dSearch = null;
            try
            {
                if (!string.IsNullOrEmpty(dataValue.ItemPath))
                {
                    dSearch = new DirectorySearcher(new DirectoryEntry(dataValue.ItemPath, userName, password));
                    dSearch.PropertiesToLoad.AddRange(attributes);
                    // Exact, case-sensitive match: only "group" entries also load their member
                    // list.
                    if (dataValue.ObjectClass == "group")
                    {
                        dSearch.PropertiesToLoad.Add("member");
                    }
                    dSearch.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Error(ex, "Error occured while getting DirectorySearcher.");
                // Logged and rethrown unchanged, so the finished message appears only on success.
                throw;
            }
            Logging.Log.Info("GetDirectorySearcher() finished.");
            return dSearch;
        }
        
        /// <summary>
        /// True if either credential check succeeds: first with default options, then with
        /// Negotiate and SimpleBind.
        /// </summary>
        private static bool IsValidConnection(string domainName, string userName, string password)
        {
            bool isValidCon = false;
            using (PrincipalContext pcCurrentDomain = new PrincipalContext(ContextType.Domain, domainName))
            {
                try
                {
                    if (pcCurrentDomain.ValidateCredentials(userName, password))
                    {
                        isValidCon = true;
                    }
                }
                catch (DirectoryOperationException ex)
                {
                    // Only a DirectoryOperationException from the first check is absorbed, so
                    // control falls through to the second attempt; any other exception, or any
                    // from the second attempt, reaches the caller.
                    Logging.Log.Error(ex.Message);
                }
                if (!isValidCon)
                {
                    if (pcCurrentDomain.ValidateCredentials(userName, password, ContextOptions.Negotiate | ContextOptions.SimpleBind))
                    {
                        isValidCon = true;
                    }
                }
            }
            return isValidCon;
        }
        /// <summary>
        /// Returns null when the server name or either credential is empty, when validation fails,
        /// or when anything throws; exceptions are logged, not rethrown.
        /// </summary>
        public static DirectoryEntry GetDirectoryEntry(string serverNameOrIp, string userName, string password)
        {
            Logging.Log.Info($"GetDirectoryEntry() started for {serverNameOrIp}");
            DirectoryEntry dirEntry = null;
            try
            {
                if (!string.IsNullOrEmpty(serverNameOrIp))
                {
                    var serverIp = serverNameOrIp;
                    if (!serverIp.Contains("LDAP://"))
                    {
                        serverIp = "LDAP://" + serverIp;
                    }
                    if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password) && IsValidConnection(serverNameOrIp.Replace("LDAP://", ""), userName, password))
                    {
                        dirEntry = new DirectoryEntry(serverIp, userName, password);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Error(ex, $"Failed to Authenticate in Selected Domain: {ex.Message}");
            }
            Logging.Log.Info("GetDirectoryEntry() finished.");
            return dirEntry;
        }
        private static SearchResponse FetchDeletedUsers(LdapConnection ldpConnection, string distinguishedName)
        {
            SearchResponse response = null;
            try
            {
                Logging.Log.Debug($"Fetching deleted users for '{distinguishedName}'...");
                if (ldpConnection != null)
                {
                    // Searches only direct children of the base for user or inetOrgPerson objects
                    // marked IsDeleted, returning objectSID and sAMAccountName; a null connection
                    // yields null.
                    SearchRequest request = new SearchRequest(distinguishedName, "(&(|(objectClass=user)(objectClass=inetOrgPerson))(IsDeleted=TRUE))", System.DirectoryServices.Protocols.SearchScope.OneLevel, new string[] { "objectSID", "sAMAccountName" });
                    // Without this control the server leaves deleted objects out of results.
                    ShowDeletedControl deletedControl = new ShowDeletedControl();
                    request.Controls.Add(deletedControl);
                    // A null cookie starts synchronization from the beginning; int.MaxValue sets
                    // the attribute count limit.
                    DirSyncRequestControl dirSyncRC = new DirSyncRequestControl(null, System.DirectoryServices.Protocols.DirectorySynchronizationOptions.IncrementalValues, int.MaxValue);
                    request.Controls.Add(dirSyncRC);
                    response = (SearchResponse)ldpConnection.SendRequest(request);
                }
            }
            catch (Exception ex)
            {
                Logging.Log.Error(ex, "Error occured while fetching deleted users.");
                throw;
            }
            return response;
        }

        /// <summary>
        /// Port 389, LDAP version 3, no referral chasing, and binding on the first request; an
        /// empty user name leaves no credential set.
        /// </summary>
        private static LdapConnection CreateLdapConnection(string domainName, string userName, string password)
        {
            LdapConnection connection = new LdapConnection(new LdapDirectoryIdentifier(domainName, 389));
            NetworkCredential credential = null;
            if (!string.IsNullOrEmpty(userName))
            {
                string pattern = "^(.*\\\\)?([^\\@]*)(@.*)?$";
                credential = new NetworkCredential(Regex.Replace(userName, pattern, "$2"), password);
            }
            connection.Credential = credential;
            connection.SessionOptions.ProtocolVersion = 3;
            connection.SessionOptions.ReferralChasing = ReferralChasingOptions.None;
            connection.AutoBind = true;

            return connection;
        }

        /// <summary>
        /// Returns the first distinguishedName value, or an empty string when the entry is null.
        /// </summary>
        private static string RetrieveDistinguishedName(DirectoryEntry de)
        {
            string distinguishedName = string.Empty;
            if (de?.Properties["distinguishedName"] != null)
            {
                distinguishedName = de.Properties["distinguishedName"][0].ToString();
            }

            return distinguishedName;
        }
    }
}

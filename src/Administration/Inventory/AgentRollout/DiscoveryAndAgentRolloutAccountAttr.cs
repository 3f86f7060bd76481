/*
 * Plain data holders for the agent rollout feature, with null or zero defaults for unset values.
 * They include the account form model, rollout configuration and assignment records, server
 * details and assigned rollout credentials. Each RolloutAccountCredentials carries an AssignId
 * that links it to an account's credential id.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.AgentRollout
{
  /// <summary>
  /// Form model; Login holds "domain\login" or a bare login, and AccountCredentialId is 0 until the
  /// service assigns one.
  /// </summary>
  public class DiscoveryAndAgentRolloutAccountAttr
    {
        public string Name { get; set; } =null;
        public string Login { get; set; } = null;
        public string Password { get; set; } = null;
        public int AccountCredentialId { get; set; } = 0;

    }
    /// <summary>
    /// GetAccounts reads only id from this, to look up the credentials assigned to the Windows
    /// rollout configuration.
    /// </summary>
    public class RolloutServerConfigurationAssignmentAttr
    {
        public int id { get; set; } = 0;
        public int rolloutId { get; set; } = 0;
        public string rolloutName { get; set; } = null;
        public string status { get; set; } = null;
        public string scheduleId { get; set; } = null;
        public string lastStatusUpdate { get; set; } = null;
        public string createTime { get; set; } = null;
    }

    public class RolloutServerConfigGroups
    {
        public int groupId { get; set; } = 0;
        public string groupName { get; set; } = null;
    }

    /// <summary>
    /// Starts as an empty string; SetStatusOfRollout stores the enum member's name as text, not its
    /// number.
    /// </summary>
    public class RolloutStatus
    {
        public string status { get; set; } 

        public RolloutStatus()
        {
            status = "";
        }
        public void SetStatusOfRollout(RolloutStatusType rolloutStatus)
        {
            status = rolloutStatus.ToString();
        }
    }

    public class RolloutServerInfo
    {
        public int ObjectId { get; set; } = 0;
        public string ObjectName { get; set; } = null;
        public string IPAddress { get; set; } = null;
        public string OperatingSystemName { get; set; } = null;
        public string ObjectSmallIcon { get; set; } = null;
        public string ObjectLargeIcon { get; set; } = null;
        public string TopologyType { get; set; } = null;
    }

    /// <summary>
    /// Public fields rather than properties; AddNewAccount reads its errorCode when reporting the
    /// rollout assignment outcome.
    /// </summary>
    public class AccountCredentialDetails
    {
        public int accountId = 0;
        public int errorCode = 0;
    }

    public class RolloutCredentialsArr
    {
        /// <summary>
        /// Null or empty when no credentials are assigned; GetAccounts checks both before
        /// filtering.
        /// </summary>
        public RolloutAccountCredentials[] RolloutAccount { get; set; } = null;
    }

    public class RolloutAccountCredentials
    {
        public int RolloutAccountID { get; set; } = 0;
        public int RolloutAccountOrder { get; set; } = 0;
        public string Name { get; set; }= null;
        public string RolloutAccountDomain { get; set; } = null;
        public string RolloutAccountLogin { get; set; } = null;
        public string RolloutAccountPassword { get; set; } = null;
        /// <summary>
        /// Compared with an account's accountCredentialId to decide which accounts belong to
        /// rollout.
        /// </summary>
        public int AssignId { get; set; } = 0;
    }

    public class RolloutConfigurationAttrs
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string os { get; set; }
        public string installDirectory { get; set; }
        public bool silentInstaller { get; set; }
        public string installerName { get; set; }
        public string serviceName { get; set; }
        public string notes { get; set; }
    }
}

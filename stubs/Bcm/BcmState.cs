// Stand-in for the data held by the outside client-management server (its operators, devices,
// device groups, rollout accounts, folders, configurations and assignments, discovery scans,
// configurations, target lists and schedules, sessions, enums, translations and error texts).
// The real server commands other machines and can't be had here; BcmServer serves this state.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace TrackIt.Stubs.Bcm
{
    /// <summary>
    /// The in-memory state of the client-management stand-in. Every object gets its id from one
    /// counter, so no two objects share an id. The server locks this object while it answers a
    /// request; the seeding methods lock it too.
    /// </summary>
    public class BcmState
    {
        /// <summary>
        /// The role a rollout server and discovery scanner device carries.
        /// </summary>
        public const string ScannerRole = "riscanner";

        /// <summary>
        /// The topology of a device that has no agent.
        /// </summary>
        public const string UnconnectedTopology = "_DB_DEVTYPE_UNCONNECTED_";

        /// <summary>
        /// The topology of a device with an agent.
        /// </summary>
        public const string ClientTopology = "_DB_DEVTYPE_CLIENT_";

        /// <summary>
        /// The topology of a master (and scanner) device.
        /// </summary>
        public const string MasterTopology = "_DB_DEVTYPE_MASTER_";

        /// <summary>
        /// The attribute holding a device's name.
        /// </summary>
        public const string NameAttribute = "_DB_ATTR_NAME_";

        /// <summary>
        /// The attribute holding a device's topology type.
        /// </summary>
        public const string TopologyAttribute = "_DB_ATTR_DEVICE_TOPOLOGYTYPE_";

        /// <summary>
        /// The protocols a new discovery scan configuration holds, inactive and without
        /// credentials.
        /// </summary>
        public static readonly string[] DefaultProtocols = { "SNMP", "WMI", "SSH", "HTTP" };

        /// <summary>
        /// The status names that rollout and discovery assignments take.
        /// </summary>
        public static readonly string[] StatusNames =
        {
            "_STATUS_ASSIGNPAUSED_", "_STATUS_UNASSIGNEDPAUSED_", "_STATUS_ASSIGNWAITING_", "_STATUS_UPDATEWAITING_",
            "_STATUS_REASSIGNWAITING_", "_STATUS_UNASSIGNWAITING_", "_STATUS_EXECUTEDOK_", "_STATUS_EXECUTING_",
            "_STATUS_EXECUTESCHEDULED_", "_STATUS_ASSIGNSENT_", "_STATUS_CONFIGUREFAILURE_", "_STATUS_UPDATESENT_",
            "_STATUS_ASSIGNOK_"
        };

        private int nextId = 1;

        /// <summary>
        /// Gets the console operators (object class 102). Basic authentication checks them.
        /// </summary>
        public List<BcmOperator> Operators { get; } = new List<BcmOperator>();

        /// <summary>
        /// Gets the devices.
        /// </summary>
        public List<BcmDevice> Devices { get; } = new List<BcmDevice>();

        /// <summary>
        /// Gets the device groups; root groups have ParentId 0.
        /// </summary>
        public List<BcmDeviceGroup> DeviceGroups { get; } = new List<BcmDeviceGroup>();

        /// <summary>
        /// Gets the credential accounts used by rollouts.
        /// </summary>
        public List<BcmAccount> Accounts { get; } = new List<BcmAccount>();

        /// <summary>
        /// Gets the rollout folders.
        /// </summary>
        public List<BcmRolloutFolder> RolloutFolders { get; } = new List<BcmRolloutFolder>();

        /// <summary>
        /// Gets the rollout configurations.
        /// </summary>
        public List<BcmRolloutConfiguration> RolloutConfigurations { get; } = new List<BcmRolloutConfiguration>();

        /// <summary>
        /// Gets the assignments of rollout configurations to rollout servers.
        /// </summary>
        public List<BcmRolloutAssignment> RolloutAssignments { get; } = new List<BcmRolloutAssignment>();

        /// <summary>
        /// Gets the schedules, shared by rollout assignments and discovery scans.
        /// </summary>
        public List<BcmSchedule> Schedules { get; } = new List<BcmSchedule>();

        /// <summary>
        /// Gets the discovery scans.
        /// </summary>
        public List<BcmScan> Scans { get; } = new List<BcmScan>();

        /// <summary>
        /// Gets the discovery scan configurations.
        /// </summary>
        public List<BcmScanConfiguration> ScanConfigurations { get; } = new List<BcmScanConfiguration>();

        /// <summary>
        /// Gets the discovery target lists.
        /// </summary>
        public List<BcmTargetList> TargetLists { get; } = new List<BcmTargetList>();

        /// <summary>
        /// Gets the open device sessions.
        /// </summary>
        public List<BcmSession> Sessions { get; } = new List<BcmSession>();

        /// <summary>
        /// Gets the connection tokens handed out.
        /// </summary>
        public List<string> ConnectionTokens { get; } = new List<string>();

        /// <summary>
        /// Gets the enum groups (such as "DeviceType"): group name to its members.
        /// </summary>
        public Dictionary<string, List<BcmEnumMember>> EnumGroups { get; } =
            new Dictionary<string, List<BcmEnumMember>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the keyword translations: "language|keyword" to text. A keyword without a
        /// translation is answered with itself; one set to null is left out of the answer.
        /// </summary>
        public Dictionary<string, string> Keywords { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the error texts: "language|code" for one language, or the code alone for all.
        /// </summary>
        public Dictionary<string, string> ErrorTexts { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the refused requests: a pattern matching "METHOD path" (such as "PUT schedule/") to
        /// the fault code the server answers it with.
        /// </summary>
        public Dictionary<string, int> Faults { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BcmState"/> class with the error texts of
        /// the codes the server answers.
        /// </summary>
        public BcmState()
        {
            this.ErrorTexts[BcmErrors.InvalidRequest.ToString()] = "The request is not valid.";
            this.ErrorTexts[BcmErrors.AccessDenied.ToString()] = "Access denied: the operator is not an administrator.";
            this.ErrorTexts[BcmErrors.NotFound.ToString()] = "The object was not found.";
            this.ErrorTexts[BcmErrors.DuplicateName.ToString()] = "An object with this name already exists.";
            this.ErrorTexts[BcmErrors.DomainTooLong.ToString()] = "The domain name is too long.";
            this.ErrorTexts[BcmErrors.InvalidSession.ToString()] = "The session is not valid.";
            this.ErrorTexts[BcmErrors.NoAgent.ToString()] = "The device has no agent.";
        }

        /// <summary>
        /// Returns the next free object id.
        /// </summary>
        public int NewId()
        {
            lock (this)
            {
                return this.nextId++;
            }
        }

        #region Seeding

        /// <summary>
        /// Adds a console operator.
        /// </summary>
        /// <param name="login">The login.</param>
        /// <param name="password">The password.</param>
        /// <param name="isAdministrator">Whether the operator has administrator rights.</param>
        public BcmOperator AddOperator(string login, string password, bool isAdministrator = true)
        {
            lock (this)
            {
                var op = new BcmOperator { Id = this.NewId(), Login = login, Password = password, Name = login, IsAdministrator = isAdministrator };
                this.Operators.Add(op);
                return op;
            }
        }

        /// <summary>
        /// Adds a device with its name and topology attributes set.
        /// </summary>
        /// <param name="name">The device name.</param>
        /// <param name="topologyType">The topology, such as "_DB_DEVTYPE_CLIENT_".</param>
        public BcmDevice AddDevice(string name, string topologyType = ClientTopology)
        {
            lock (this)
            {
                var device = new BcmDevice { Id = this.NewId() };
                device.Attributes[NameAttribute] = name;
                device.Attributes[TopologyAttribute] = topologyType;
                this.Devices.Add(device);
                return device;
            }
        }

        /// <summary>
        /// Adds a master device carrying the rollout-server and discovery-scanner role.
        /// </summary>
        /// <param name="name">The device name.</param>
        public BcmDevice AddScanner(string name)
        {
            lock (this)
            {
                var device = this.AddDevice(name, MasterTopology);
                device.Roles.Add(ScannerRole);
                return device;
            }
        }

        /// <summary>
        /// Adds a device group.
        /// </summary>
        /// <param name="name">The group name.</param>
        /// <param name="parentId">The parent group id, 0 for a root group.</param>
        public BcmDeviceGroup AddDeviceGroup(string name, int parentId = 0)
        {
            lock (this)
            {
                var group = new BcmDeviceGroup { Id = this.NewId(), Name = name, ParentId = parentId };
                this.DeviceGroups.Add(group);
                return group;
            }
        }

        /// <summary>
        /// Adds a rollout folder.
        /// </summary>
        /// <param name="name">The folder name.</param>
        public BcmRolloutFolder AddRolloutFolder(string name)
        {
            lock (this)
            {
                var folder = new BcmRolloutFolder { Id = this.NewId(), Name = name };
                this.RolloutFolders.Add(folder);
                return folder;
            }
        }

        /// <summary>
        /// Adds a rollout configuration to a folder.
        /// </summary>
        /// <param name="folderId">The folder id.</param>
        /// <param name="name">The configuration name, such as "Windows Agent Rollout".</param>
        /// <param name="os">The operating-system key, such as "_OS_ROLLOUT_ALLWINDOWS_".</param>
        public BcmRolloutConfiguration AddRolloutConfiguration(int folderId, string name, string os = null)
        {
            lock (this)
            {
                var configuration = new BcmRolloutConfiguration { Id = this.NewId(), FolderId = folderId };
                configuration.Attributes["name"] = name;
                configuration.Attributes["type"] = "_DB_ROLLOUTTYPE_INSTALL_";
                configuration.Attributes["os"] = os;
                this.RolloutConfigurations.Add(configuration);
                return configuration;
            }
        }

        /// <summary>
        /// Adds a credential account.
        /// </summary>
        public BcmAccount AddAccount(string name, string domain, string login, string password)
        {
            lock (this)
            {
                var account = new BcmAccount { Id = this.NewId(), Name = name, Domain = domain, Login = login, Password = password };
                this.Accounts.Add(account);
                return account;
            }
        }

        /// <summary>
        /// Adds a member to an enum group, such as a device type.
        /// </summary>
        /// <param name="group">The group name, such as "DeviceType".</param>
        /// <param name="name">The member name (a keyword that translates).</param>
        /// <param name="value">The member value.</param>
        public void AddEnumMember(string group, string name, string value)
        {
            lock (this)
            {
                if (!this.EnumGroups.TryGetValue(group, out var members))
                {
                    members = new List<BcmEnumMember>();
                    this.EnumGroups[group] = members;
                }
                members.Add(new BcmEnumMember { Name = name, Value = value });
            }
        }

        /// <summary>
        /// Sets the translation of a keyword in one language ("American", "Espanol", "Francais",
        /// "Deutsch").
        /// </summary>
        public void SetKeyword(string language, string keyword, string text)
        {
            lock (this)
            {
                this.Keywords[language + "|" + keyword] = text;
            }
        }

        /// <summary>
        /// Sets the text of an error code, for one language or (language null) for all.
        /// </summary>
        public void SetErrorText(int code, string text, string language = null)
        {
            lock (this)
            {
                this.ErrorTexts[language == null ? code.ToString() : language + "|" + code] = text;
            }
        }

        #endregion

        #region Lookups

        /// <summary>
        /// Finds a device by id, or null.
        /// </summary>
        public BcmDevice FindDevice(int id)
        {
            return this.Devices.FirstOrDefault(d => d.Id == id);
        }

        /// <summary>
        /// Finds a scan by id, or null.
        /// </summary>
        public BcmScan FindScan(int id)
        {
            return this.Scans.FirstOrDefault(s => s.Id == id);
        }

        /// <summary>
        /// Finds a schedule by id, or null.
        /// </summary>
        public BcmSchedule FindSchedule(int id)
        {
            return this.Schedules.FirstOrDefault(s => s.Id == id);
        }

        /// <summary>
        /// Creates a disabled daily schedule.
        /// </summary>
        internal BcmSchedule NewSchedule(string name)
        {
            var schedule = new BcmSchedule { Id = this.NewId(), Name = name };
            schedule.Validity = new JObject { ["execution"] = "disabled", ["termination"] = "never", ["terminationRunCount"] = 0 };
            schedule.Frequency = new JObject
            {
                ["type"] = "schedule",
                ["scheduleType"] = "daily",
                ["scheduleDayOfWeek"] = null,
                ["scheduleDayOfMonth"] = null,
                ["period"] = "at",
                ["periodAt"] = "00:00"
            };
            this.Schedules.Add(schedule);
            return schedule;
        }

        #endregion
    }

    /// <summary>
    /// A console operator (an instance of object class 102).
    /// </summary>
    public class BcmOperator
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the login.</summary>
        public string Login { get; set; }

        /// <summary>Gets or sets the password.</summary>
        public string Password { get; set; }

        /// <summary>Gets or sets the display name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets whether the operator has administrator rights.</summary>
        public bool IsAdministrator { get; set; }
    }

    /// <summary>
    /// A managed device. Its attributes are the "_DB_ATTR_..." values the device answer carries.
    /// </summary>
    public class BcmDevice
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the name (the "_DB_ATTR_NAME_" attribute).</summary>
        public string Name
        {
            get { return this.Attributes.TryGetValue(BcmState.NameAttribute, out var name) ? name : null; }
            set { this.Attributes[BcmState.NameAttribute] = value; }
        }

        /// <summary>Gets or sets the topology (the "_DB_ATTR_DEVICE_TOPOLOGYTYPE_" attribute).</summary>
        public string TopologyType
        {
            get { return this.Attributes.TryGetValue(BcmState.TopologyAttribute, out var type) ? type : null; }
            set { this.Attributes[BcmState.TopologyAttribute] = value; }
        }

        /// <summary>Gets the roles, such as "riscanner".</summary>
        public HashSet<string> Roles { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the attributes, such as "_DB_ATTR_DEV_GUID_", "_DB_ATTR_DISCOVEREDBY_",
        /// "_DB_ATTR_SCANTIME_", "_DB_ATTR_DEVICE_IPADDRESS_", "_DB_ATTR_DEV_OSNAME_".
        /// </summary>
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets the financial values ("Vendor", "PONumber", "PurchaseDate", "LifeCycleStatus"...).
        /// </summary>
        public Dictionary<string, string> Financial { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Gets the CMDB rows of this device per view (such as "Atrium_CMDB_ComputerSystem"). The
        /// server adds DeviceID and DeviceName to each row it answers.
        /// </summary>
        public Dictionary<string, List<Dictionary<string, string>>> CmdbRows { get; } =
            new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Gets or sets the hardware inventory summary ("Processor": [...], "KeywordTranslation": {...}).</summary>
        public JObject HardwareSummary { get; set; }

        /// <summary>Gets or sets the security inventory summary ("IAntiMalware": [...], "IFirewall": [...]).</summary>
        public JObject SecuritySummary { get; set; }

        /// <summary>Gets the installed software (instances of object class 123).</summary>
        public JArray Software { get; } = new JArray();

        /// <summary>
        /// Gets or sets the discovery log of a scanner device, lines separated by "\n".
        /// </summary>
        public string DiscoveryLog { get; set; }

        /// <summary>Gets the times an audit was asked for this device.</summary>
        public List<DateTime> AuditRequests { get; } = new List<DateTime>();

        /// <summary>
        /// Adds a CMDB row for a view.
        /// </summary>
        public void AddCmdbRow(string view, Dictionary<string, string> row)
        {
            if (!this.CmdbRows.TryGetValue(view, out var rows))
            {
                rows = new List<Dictionary<string, string>>();
                this.CmdbRows[view] = rows;
            }
            rows.Add(row);
        }
    }

    /// <summary>
    /// A device group; its members are device ids.
    /// </summary>
    public class BcmDeviceGroup
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the parent group id (0 for a root group).</summary>
        public int ParentId { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the notes.</summary>
        public string Notes { get; set; }

        /// <summary>Gets the member device ids.</summary>
        public List<int> Members { get; } = new List<int>();
    }

    /// <summary>
    /// A credential account used by rollouts.
    /// </summary>
    public class BcmAccount
    {
        /// <summary>Gets or sets the id (accountCredentialId).</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the domain.</summary>
        public string Domain { get; set; }

        /// <summary>Gets or sets the login.</summary>
        public string Login { get; set; }

        /// <summary>Gets or sets the password.</summary>
        public string Password { get; set; }

        /// <summary>Gets or sets the notes.</summary>
        public string Notes { get; set; }
    }

    /// <summary>
    /// A rollout folder.
    /// </summary>
    public class BcmRolloutFolder
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the notes.</summary>
        public string Notes { get; set; }
    }

    /// <summary>
    /// A rollout configuration; its attributes are "name", "type", "os", "installDirectory",
    /// "silentInstaller", "installerName", "serviceName" and "notes".
    /// </summary>
    public class BcmRolloutConfiguration
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the folder id.</summary>
        public int FolderId { get; set; }

        /// <summary>Gets the attributes.</summary>
        public JObject Attributes { get; } = new JObject();

        /// <summary>Gets the name.</summary>
        public string Name
        {
            get { return (string)this.Attributes["name"]; }
        }
    }

    /// <summary>
    /// A rollout configuration assigned to a rollout server, with its credentials and groups.
    /// </summary>
    public class BcmRolloutAssignment
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the rollout server device id.</summary>
        public int ServerId { get; set; }

        /// <summary>Gets or sets the rollout configuration id.</summary>
        public int RolloutId { get; set; }

        /// <summary>Gets or sets the status name.</summary>
        public string Status { get; set; }

        /// <summary>Gets or sets the schedule id.</summary>
        public int ScheduleId { get; set; }

        /// <summary>Gets or sets the time of the last status change (UTC).</summary>
        public DateTime LastStatusUpdate { get; set; }

        /// <summary>Gets or sets the creation time (UTC).</summary>
        public DateTime CreateTime { get; set; }

        /// <summary>Gets the linked credentials.</summary>
        public List<BcmRolloutAccount> RolloutAccounts { get; } = new List<BcmRolloutAccount>();

        /// <summary>Gets the assigned device groups.</summary>
        public List<BcmRolloutGroup> Groups { get; } = new List<BcmRolloutGroup>();
    }

    /// <summary>
    /// A credential linked to a rollout assignment.
    /// </summary>
    public class BcmRolloutAccount
    {
        /// <summary>Gets or sets the id of this link (RolloutAccountID).</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the order.</summary>
        public int Order { get; set; }

        /// <summary>Gets or sets the linked account id (AssignId).</summary>
        public int AccountId { get; set; }
    }

    /// <summary>
    /// A device group assigned to a rollout assignment.
    /// </summary>
    public class BcmRolloutGroup
    {
        /// <summary>Gets or sets the group id.</summary>
        public int GroupId { get; set; }

        /// <summary>Gets or sets whether the rollout installs automatically on the group.</summary>
        public bool Automatic { get; set; }
    }

    /// <summary>
    /// A schedule: name, validity and frequency as the API shapes them.
    /// </summary>
    public class BcmSchedule
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the validity ("execution", "termination", "terminationRunCount").</summary>
        public JObject Validity { get; set; }

        /// <summary>Gets or sets the frequency ("type", "scheduleType", "scheduleDayOfWeek", ...).</summary>
        public JObject Frequency { get; set; }
    }

    /// <summary>
    /// A discovery scan of a scanner device, with its assignment and schedule.
    /// </summary>
    public class BcmScan
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the scanner device id.</summary>
        public int ScannerId { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the notes.</summary>
        public string Notes { get; set; }

        /// <summary>Gets or sets the creation time (UTC).</summary>
        public DateTime CreateDate { get; set; }

        /// <summary>Gets or sets the update time (UTC).</summary>
        public DateTime UpdateDate { get; set; }

        /// <summary>Gets or sets the assignment id.</summary>
        public int AssignmentId { get; set; }

        /// <summary>Gets or sets the schedule id.</summary>
        public int ScheduleId { get; set; }

        /// <summary>Gets or sets the assignment status name.</summary>
        public string Status { get; set; }

        /// <summary>Gets or sets the time of the last status change (UTC).</summary>
        public DateTime LastStatusUpdate { get; set; }

        /// <summary>Gets or sets the assigned configuration id (0 = none).</summary>
        public int ConfigurationId { get; set; }

        /// <summary>Gets the assigned target list ids.</summary>
        public List<int> TargetListIds { get; } = new List<int>();
    }

    /// <summary>
    /// A discovery scan configuration with its protocols.
    /// </summary>
    public class BcmScanConfiguration
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the notes.</summary>
        public string Notes { get; set; }

        /// <summary>Gets the protocols.</summary>
        public List<BcmProtocol> Protocols { get; } = new List<BcmProtocol>();
    }

    /// <summary>
    /// A protocol of a scan configuration with its credentials (plain passwords).
    /// </summary>
    public class BcmProtocol
    {
        /// <summary>Gets or sets the assignment id.</summary>
        public int AssignId { get; set; }

        /// <summary>Gets or sets the protocol name, such as "SNMP".</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets whether the protocol is active.</summary>
        public bool IsActive { get; set; }

        /// <summary>Gets the credentials.</summary>
        public List<BcmCredential> Credentials { get; } = new List<BcmCredential>();
    }

    /// <summary>
    /// A protocol credential.
    /// </summary>
    public class BcmCredential
    {
        /// <summary>Gets or sets the community (SNMP).</summary>
        public string Community { get; set; }

        /// <summary>Gets or sets the login.</summary>
        public string Login { get; set; }

        /// <summary>Gets or sets the password.</summary>
        public string Password { get; set; }
    }

    /// <summary>
    /// A discovery target list.
    /// </summary>
    public class BcmTargetList
    {
        /// <summary>Gets or sets the id.</summary>
        public int Id { get; set; }

        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the notes.</summary>
        public string Notes { get; set; }

        /// <summary>Gets the members.</summary>
        public List<BcmTargetMember> Members { get; } = new List<BcmTargetMember>();
    }

    /// <summary>
    /// A member of a target list: an address, range or group name, with what it excludes.
    /// </summary>
    public class BcmTargetMember
    {
        /// <summary>Gets or sets the assignment id.</summary>
        public int AssignId { get; set; }

        /// <summary>Gets or sets the member text.</summary>
        public string Member { get; set; }

        /// <summary>Gets or sets the excluded text.</summary>
        public string Excluded { get; set; }
    }

    /// <summary>
    /// A session opened on a device.
    /// </summary>
    public class BcmSession
    {
        /// <summary>Gets or sets the session id.</summary>
        public string Id { get; set; }

        /// <summary>Gets or sets the device id.</summary>
        public int DeviceId { get; set; }

        /// <summary>Gets or sets the operator login.</summary>
        public string Login { get; set; }
    }

    /// <summary>
    /// A member of an enum group.
    /// </summary>
    public class BcmEnumMember
    {
        /// <summary>Gets or sets the name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the value.</summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// The error codes the stand-in answers with, in its fault envelope. The library looks their
    /// texts up with "i18n/error/{code}".
    /// </summary>
    public static class BcmErrors
    {
        /// <summary>The request body or query is not valid.</summary>
        public const int InvalidRequest = 16400;

        /// <summary>The operator has no administrator rights.</summary>
        public const int AccessDenied = 16401;

        /// <summary>The object was not found (the library tolerates this code on a name search).</summary>
        public const int NotFound = 16402;

        /// <summary>An object with the same name exists.</summary>
        public const int DuplicateName = 16405;

        /// <summary>An account domain is longer than <see cref="MaxDomainLength"/>.</summary>
        public const int DomainTooLong = 16406;

        /// <summary>The Session-Id header names no open session of that device.</summary>
        public const int InvalidSession = 16407;

        /// <summary>The device has no agent.</summary>
        public const int NoAgent = 16408;

        /// <summary>The longest account domain the server takes (a NetBIOS name).</summary>
        public const int MaxDomainLength = 15;
    }
}

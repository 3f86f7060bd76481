/*
 * Loads module, field, user, group and system-property metadata with the system account into
 * in-memory collections. Each loader builds a new collection and swaps it in whole. A static list
 * of weak references tracks every instance, so SyncChanges can reload every live instance with the
 * same DSN and raise Changed on each. A field resolves its link target on each access by sequence,
 * through the module list it was loaded with. System properties are cached in a case-insensitive
 * dictionary that each write updates along with the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SDE.Data;

namespace NAMMETADATALib
{
    /// <summary>
    /// Metadata read from the metadata tables: NAMSYSMODULES, NAMSYSFIELDS, NAMSYSPROPERTIES and
    /// the user and group tables.
    /// </summary>
    public partial class MMetadataClass : IMMetadata
    {
        private readonly string sysUsername;
        private readonly string sysPassword;
        private readonly string connectionString;
        /// <summary>
        /// Modules, users and groups are replaced rather than changed on each reload, so a caller
        /// holding the old collection keeps a consistent snapshot.
        /// </summary>
        private MModules modules;
        private MUsers users;
        private MGroups groups;
        /// <summary>
        /// Created once; its Load replaces only the dictionary inside it.
        /// </summary>
        private readonly MSysProps sysProps;

        /// <summary>
        /// Every live metadata, held weakly, so that a sync reaches the other workers of its database.
        /// </summary>
        private static readonly List<WeakReference<MMetadataClass>> Workers = new List<WeakReference<MMetadataClass>>();

        /// <summary>
        /// The instance is registered in Workers only after every load has succeeded, so a
        /// half-built instance never receives a sync.
        /// </summary>
        public MMetadataClass(string dsn, string dataSource, string catalog, string sysUsername, string sysPassword)
        {
            this.DSN = dsn;
            this.DataSource = dataSource;
            this.Catalog = catalog;
            this.sysUsername = sysUsername;
            this.sysPassword = sysPassword;
            this.connectionString = DBManager.BuildConnectionString(dataSource, catalog, sysUsername, sysPassword);
            this.sysProps = new MSysProps(this);
            this.LoadModules();
            this.LoadUsers();
            this.sysProps.Load();
            lock (Workers)
            {
                // Dead references are pruned each time an instance is built, so the list grows
                // only with live instances.
                Workers.RemoveAll(worker => !worker.TryGetTarget(out _));
                Workers.Add(new WeakReference<MMetadataClass>(this));
            }
        }

        public string DSN { get; }
        public string DataSource { get; }
        public string Catalog { get; }
        public SDEDBType DBType => SDEDBType.SQLServer;
        public string GetSysUsername() => this.sysUsername;
        /// <summary>
        /// The dsn argument plays no part: this always returns the password given to the
        /// constructor.
        /// </summary>
        public string GetSysPasswd(string dsn) => this.sysPassword;
        public SysPropIndexer SysProp => this.sysProps.SysProp;
        public IMSysProps SysProps => this.sysProps;
        public IMModules Modules => this.modules;
        public IMGroups Groups => this.groups;
        public IMUsers Users => this.users;

        /// <summary>
        /// Raised after a change was synced, for what the metadata does not hold (resources).
        /// </summary>
        public event Action<string, string, string> Changed;

        /// <summary>
        /// The live instances are copied out under the lock and refreshed outside it, so reloads
        /// and Changed handlers run without holding the lock. This instance is among them. DSN is
        /// compared with ==, which is ordinal and case-sensitive.
        /// </summary>
        public void SyncChanges(string action, string category, string param)
        {
            List<MMetadataClass> live;
            lock (Workers)
                live = Workers.Select(worker => worker.TryGetTarget(out var metadata) ? metadata : null)
                    .Where(metadata => metadata != null && metadata.DSN == this.DSN).ToList();
            foreach (var metadata in live)
            {
                metadata.Refresh(action, category, param);
                metadata.Changed?.Invoke(action, category, param);
            }
        }

        /// <summary>
        /// Only category chooses the reload: "10" reloads system properties; "1", "2" and "15"
        /// reload users and groups; anything else, including null, reloads modules.
        /// </summary>
        public void Refresh(string action, string category, string param)
        {
            switch (category)
            {
                case "10":
                    this.sysProps.Load();
                    break;
                case "1":
                case "2":
                case "15":
                    this.LoadUsers();
                    break;
                default:
                    this.LoadModules();
                    break;
            }
        }

        /// <summary>
        /// Runs a query with the system account and hands each row to the reader.
        /// </summary>
        internal void Query(string sql, Action<IDataRecord> onRow, IDictionary<string, object> parameters = null)
        {
            // Each call opens its own connection, which is disposed along with the reader when the
            // rows are done or the callback throws.
            using (var db = new DBManager(this.connectionString))
            using (var reader = db.ExecuteReader(sql, parameters))
            {
                while (reader.Read())
                    onRow(reader);
            }
        }

        /// <summary>
        /// Returns the affected row count that ExecuteNonQuery reports.
        /// </summary>
        internal int Execute(string sql, IDictionary<string, object> parameters)
        {
            using (var db = new DBManager(this.connectionString))
                return db.ExecuteNonQuery(sql, parameters);
        }

        private static string Text(IDataRecord row, int i) => row.IsDBNull(i) ? null : Convert.ToString(row.GetValue(i));

        private static int Number(IDataRecord row, int i) => row.IsDBNull(i) ? 0 : Convert.ToInt32(row.GetValue(i));

        private void LoadModules()
        {
            // Modules are read first so that each field row can find its module by MODULESEQ. A
            // field whose module is missing is dropped.
            var loaded = new MModules();
            this.Query("SELECT SEQUENCE, NAME, DISPLAYNAME, TABLENAME FROM NAMSYSMODULES ORDER BY SEQUENCE", row =>
                loaded.Add(new MModule(Number(row, 0), Text(row, 1), Text(row, 2), Text(row, 3))));
            this.Query("SELECT MODULESEQ, SEQUENCE, NAME, DISPLAYNAME, BASENAME, DBTYPE, DETYPE, ISVIRTUAL, LINKMODULESEQ, LINKFIELDSEQ FROM NAMSYSFIELDS ORDER BY MODULESEQ, SEQUENCE", row =>
            {
                var module = (MModule)loaded.GetModuleBySequence(Number(row, 0));
                // A field is given the new list, not the published one, so its LinkField resolves
                // within the same snapshot.
                module?.FieldList.Add(new MField(module, loaded, Number(row, 1), Text(row, 2), Text(row, 3), Text(row, 4),
                    Number(row, 5), Number(row, 6), Number(row, 7) != 0, Number(row, 8), Number(row, 9)));
            });
            // The swap comes last, so if a query throws, the previous modules stay in place.
            this.modules = loaded;
        }

        private void LoadUsers()
        {
            var loadedUsers = new MUsers();
            this.Query("SELECT SEQUENCE, CODE, ISSA, PWDEXPIRES, PWDEXPIRYDATE, PWDWARNDAYS FROM _PERSONNEL_ ORDER BY SEQUENCE", row =>
            {
                // A NULL PWDEXPIRYDATE gives no expiry, which PwdExpiryDays reports as never
                // expiring.
                var expiry = row.IsDBNull(4) ? (DateTime?)null : Convert.ToDateTime(row.GetValue(4));
                loadedUsers.Add(new MUser(Number(row, 0), Text(row, 1), Number(row, 2) != 0, Number(row, 3) != 0, expiry, Number(row, 5)) { Metadata = this });
            });
            var loadedGroups = new MGroups();
            this.Query("SELECT SEQUENCE, CODE FROM _GROUPS_ ORDER BY SEQUENCE", row =>
                loadedGroups.Add(new MGroup(Number(row, 0), Text(row, 1))));
            this.Query("SELECT \"_GROUP_\", \"_MEMBER_\" FROM _GROUPDET_ ORDER BY \"_GROUP_\", \"_MEMBER_\"", row =>
                ((MGroup)loadedGroups.GetGroupBySequence(Number(row, 0)))?.Members.Add(Number(row, 1)));
            // Hidden fields are attached to the new groups before they are published.
            this.LoadHiddenFields(loadedGroups);
            // Users and groups are swapped together only after every query has succeeded.
            this.users = loadedUsers;
            this.groups = loadedGroups;
        }
    }

    public partial class MModules : List<IMModule>, IMModules
    {
        /// <summary>
        /// This is a linear search that returns null when no module matches; the other lookups
        /// below work the same way.
        /// </summary>
        public IMModule GetModuleBySequence(int sequence) => this.FirstOrDefault(m => m.Sequence == sequence);
    }

    public partial class MModule : IMModule
    {
        /// <summary>
        /// Internal so the loader can fill it; Fields exposes this same list.
        /// </summary>
        internal readonly MFields FieldList = new MFields();

        public MModule(int sequence, string name, string displayName, string tableName)
        {
            this.Sequence = sequence;
            this.name = name;
            this.DisplayName = displayName;
            this.TableName = tableName;
        }

        public int Sequence { get; }
        public string name { get; }
        public string DisplayName { get; }
        public string TableName { get; }
        public IMFields Fields => this.FieldList;
    }

    public partial class MFields : List<IMField>, IMFields
    {
        public IMField GetFieldBySequence(int sequence) => this.FirstOrDefault(f => f.Sequence == sequence);

        /// <summary>
        /// Base names are matched ignoring case.
        /// </summary>
        public IMField GetFieldByBaseName(string baseName) => this.FirstOrDefault(f => string.Equals(f.BaseName, baseName, StringComparison.OrdinalIgnoreCase));

        public IMField GetFieldByDisplayName(string displayName) => this.FirstOrDefault(f => string.Equals(f.DisplayName, displayName, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// An index outside the list makes the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public IMField GetFieldByIndex(int index) => this[index];
    }

    public partial class MField : IMField
    {
        private readonly IMModules modules;
        private readonly int linkModuleSequence;
        private readonly int linkFieldSequence;

        public MField(IMModule module, IMModules modules, int sequence, string name, string displayName, string baseName,
            int dbType, int deType, bool isVirtual, int linkModuleSequence, int linkFieldSequence)
        {
            this.Module = module;
            this.modules = modules;
            this.Sequence = sequence;
            this.name = name;
            this.DisplayName = displayName;
            this.BaseName = baseName;
            this.DBType = dbType;
            this.DEType = deType;
            this.IsVirtual = isVirtual;
            this.linkModuleSequence = linkModuleSequence;
            this.linkFieldSequence = linkFieldSequence;
        }

        public int Sequence { get; }
        public string name { get; }
        public string DisplayName { get; }
        public string BaseName { get; }
        public int DBType { get; }
        public int DEType { get; }
        public bool IsVirtual { get; }
        public IMModule Module { get; }

        /// <summary>
        /// A link module sequence of 0 means no link. A missing module or field gives null. The
        /// lookup runs again on every access, against the list the field was built with.
        /// </summary>
        public IMField LinkField => this.linkModuleSequence == 0 ? null
            : this.modules.GetModuleBySequence(this.linkModuleSequence)?.Fields.GetFieldBySequence(this.linkFieldSequence);
    }

    public partial class MUsers : List<IMUser>, IMUsers
    {
        /// <summary>
        /// User names are matched ignoring case.
        /// </summary>
        public IMUser GetUserByName(string name) => this.FirstOrDefault(u => string.Equals(u.name, name, StringComparison.OrdinalIgnoreCase));

        public IMUser GetUserBySequence(int sequence) => this.FirstOrDefault(u => u.Sequence == sequence);
    }

    public partial class MUser : IMUser
    {
        /// <summary>
        /// Returned by PwdExpiryDays when no expiry applies.
        /// </summary>
        private const int NeverExpires = 999999;
        private readonly DateTime? passwordExpiry;
        private readonly int warnDays;

        public MUser(int sequence, string name, bool isSA, bool pwdExpires, DateTime? passwordExpiry, int warnDays)
        {
            this.Sequence = sequence;
            this.name = name;
            this.IsSA = isSA;
            this.PwdExpires = pwdExpires;
            this.passwordExpiry = passwordExpiry;
            this.warnDays = warnDays;
        }

        public int Sequence { get; }
        public string name { get; }
        public string LoginName => this.name;
        public bool IsSA { get; }
        public bool PwdExpires { get; }

        /// <summary>
        /// The stored date is compared with UtcNow and partial days round up. An expiry 2.3 days
        /// ahead gives 3, and one already past gives 0.
        /// </summary>
        public int PwdExpiryDays => !this.PwdExpires || this.passwordExpiry == null
            ? NeverExpires
            : Math.Max(0, (int)Math.Ceiling((this.passwordExpiry.Value - DateTime.UtcNow).TotalDays));

        /// <summary>
        /// True when daysLeft is at most warnDays. With warnDays 5, a value of 5 warns and 6 does
        /// not. The never-expires value of 999999 warns only if warnDays reaches it.
        /// </summary>
        public bool get_DisplayPwdWarning(int daysLeft) => daysLeft <= this.warnDays;
    }

    public partial class MGroups : List<IMGroup>, IMGroups
    {
        public IMGroup GetGroupBySequence(int sequence) => this.FirstOrDefault(g => g.Sequence == sequence);
    }

    public partial class MGroup : IMGroup
    {
        public MGroup(int sequence, string name)
        {
            this.Sequence = sequence;
            this.name = name;
        }

        public int Sequence { get; }
        public string name { get; }
        /// <summary>
        /// Holds the user sequences read from _GROUPDET_.
        /// </summary>
        public IList<int> Members { get; } = new List<int>();
    }

    /// <summary>
    /// System properties: rows of NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE).
    /// </summary>
    public partial class MSysProps : IMSysProps
    {
        private readonly MMetadataClass metadata;
        /// <summary>
        /// Maps each name to its sequence and value, ignoring case.
        /// </summary>
        private Dictionary<string, Tuple<int, string>> values = new Dictionary<string, Tuple<int, string>>(StringComparer.OrdinalIgnoreCase);

        public MSysProps(MMetadataClass metadata)
        {
            this.metadata = metadata;
            this.SysProp = new SysPropIndexer(this);
        }

        public SysPropIndexer SysProp { get; }

        internal void Load()
        {
            var loaded = new Dictionary<string, Tuple<int, string>>(StringComparer.OrdinalIgnoreCase);
            this.metadata.Query("SELECT SEQUENCE, NAME, VALUE FROM NAMSYSPROPERTIES", row =>
                loaded[row.GetString(1)] = Tuple.Create(Convert.ToInt32(row.GetValue(0)), row.IsDBNull(2) ? "" : Convert.ToString(row.GetValue(2))));
            this.values = loaded;
        }

        public string get_SysProp(string name)
        {
            // An unknown name gives "", never null.
            return this.values.TryGetValue(name, out var value) ? value.Item2 : "";
        }

        /// <summary>
        /// Writes the value to the database; a property that does not exist yet is added.
        /// </summary>
        public void set_SysProp(string name, string value)
        {
            // The cached sequence decides between adding and updating, with 0 meaning absent.
            if (this.GetSequenceByName(name) == 0)
            {
                this.AddNew(name, value);
                return;
            }

            this.metadata.Execute("UPDATE NAMSYSPROPERTIES SET VALUE = ?VALUE WHERE NAME = ?NAME",
                new Dictionary<string, object> { { "VALUE", value }, { "NAME", name } });
            // The cache keeps the sequence and stores a null value as "", while the database
            // receives null.
            this.values[name] = Tuple.Create(this.values[name].Item1, value ?? "");
        }

        /// <summary>
        /// The property's sequence, or 0 when there is none of that name.
        /// </summary>
        public int GetSequenceByName(string name)
        {
            return this.values.TryGetValue(name, out var value) ? value.Item1 : 0;
        }

        public void AddNew(string name, string value)
        {
            var sequence = 0;
            // The new sequence is MAX + 1, or 1 on an empty table.
            this.metadata.Query("SELECT MAX(SEQUENCE) FROM NAMSYSPROPERTIES", row => sequence = row.IsDBNull(0) ? 0 : Convert.ToInt32(row.GetValue(0)));
            sequence++;
            this.metadata.Execute("INSERT INTO NAMSYSPROPERTIES (SEQUENCE, NAME, VALUE) VALUES (?SEQUENCE, ?NAME, ?VALUE)",
                new Dictionary<string, object> { { "SEQUENCE", sequence }, { "NAME", name }, { "VALUE", value } });
            // The cache is updated directly, without reloading from the database.
            this.values[name] = Tuple.Create(sequence, value ?? "");
        }
    }
}

using System.Collections.Generic;
using SDE.Data;

namespace NAMMETADATALib
{
    /// <summary>
    /// The product's metadata: modules and their fields, users, groups and system properties,
    /// read from the metadata tables of the database.
    /// </summary>
    public partial interface IMMetadata
    {
        string DSN { get; }
        string DataSource { get; }
        string Catalog { get; }
        SDEDBType DBType { get; }
        string GetSysUsername();
        string GetSysPasswd(string dsn);

        /// <summary>
        /// System property values by name; an unknown name reads "".
        /// </summary>
        SysPropIndexer SysProp { get; }
        IMSysProps SysProps { get; }
        IMModules Modules { get; }
        IMGroups Groups { get; }
        IMUsers Users { get; }

        /// <summary>
        /// Tells the other workers of a change (action, category and parameter as numbers and
        /// text) and reloads what changed here.
        /// </summary>
        void SyncChanges(string action, string category, string param);

        /// <summary>
        /// Reloads what a change touched, here only.
        /// </summary>
        void Refresh(string action, string category, string param);
    }

    public partial interface IMModules : IEnumerable<IMModule>
    {
        /// <summary>
        /// The module, or null for an unknown sequence.
        /// </summary>
        IMModule GetModuleBySequence(int sequence);
    }

    public partial interface IMModule
    {
        int Sequence { get; }
        string name { get; }
        string DisplayName { get; }

        /// <summary>
        /// The table that holds the module's records.
        /// </summary>
        string TableName { get; }
        IMFields Fields { get; }
    }

    public partial interface IMFields : IEnumerable<IMField>
    {
        int Count { get; }

        /// <summary>
        /// The field, or null for an unknown sequence.
        /// </summary>
        IMField GetFieldBySequence(int sequence);
        IMField GetFieldByBaseName(string baseName);
        IMField GetFieldByDisplayName(string displayName);
        IMField GetFieldByIndex(int index);
    }

    public partial interface IMField
    {
        int Sequence { get; }

        /// <summary>
        /// The column name.
        /// </summary>
        string name { get; }
        string DisplayName { get; }
        string BaseName { get; }
        int DBType { get; }
        int DEType { get; }
        bool IsVirtual { get; }
        IMField LinkField { get; }
        IMModule Module { get; }
    }

    public partial interface IMUsers : IEnumerable<IMUser>
    {
        IMUser GetUserByName(string name);
        IMUser GetUserBySequence(int sequence);
    }

    public partial interface IMUser
    {
        int Sequence { get; }
        string name { get; }
        string LoginName { get; }
        bool IsSA { get; }
        bool PwdExpires { get; }

        /// <summary>
        /// Days until the password expires; 999999 when it never does.
        /// </summary>
        int PwdExpiryDays { get; }

        /// <summary>
        /// Whether a password that expires in the days given is to be warned of.
        /// </summary>
        bool get_DisplayPwdWarning(int daysLeft);
    }

    public partial interface IMGroups : IEnumerable<IMGroup>
    {
        IMGroup GetGroupBySequence(int sequence);
    }

    public partial interface IMGroup
    {
        int Sequence { get; }
        string name { get; }

        /// <summary>
        /// Sequences of the users in the group.
        /// </summary>
        IList<int> Members { get; }
    }

    public partial interface IMSysProps
    {
        string get_SysProp(string name);
        void set_SysProp(string name, string value);
        SysPropIndexer SysProp { get; }
        int GetSequenceByName(string name);
        void AddNew(string name, string value);
    }

    /// <summary>
    /// The indexed SysProp[name] property.
    /// </summary>
    public class SysPropIndexer
    {
        private readonly IMSysProps sysProps;

        public SysPropIndexer(IMSysProps sysProps)
        {
            this.sysProps = sysProps;
        }

        public string this[string name]
        {
            get { return this.sysProps.get_SysProp(name); }
            set { this.sysProps.set_SysProp(name, value); }
        }
    }
}

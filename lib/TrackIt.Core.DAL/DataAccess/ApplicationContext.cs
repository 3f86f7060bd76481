using System;
using MGCResManager;
using NAMMETADATALib;
using SDE.Data;

namespace TrackIt.Core.DAL.DataAccess
{
    /// <summary>
    /// How to reach the product's database: DSN, server (data source), catalog, the system account,
    /// and the ADO.NET provider (see <see cref="DBManager.ProviderName"/>).
    /// </summary>
    public class MerlinConnection
    {
        public string DSN { get; set; }
        public string DataSource { get; set; }
        public string Catalog { get; set; }
        public string SysUsername { get; set; }
        public string SysPassword { get; set; }
        public string Provider { get; set; } = DBManager.ProviderName;

        public string ConnectionString => DBManager.BuildConnectionString(this.DataSource, this.Catalog, this.SysUsername, this.SysPassword);
    }

    /// <summary>
    /// What a caller creates for a logged-in user: the metadata, resource strings, features and the
    /// user and group the calls run as.
    /// </summary>
    public class ApplicationContext
    {
        /// <summary>
        /// Loads the metadata of the database and finds the user by login name; the current group
        /// is the given one, else the first group the user belongs to. The language is a name of
        /// NAMSYSLANGUAGES ("English", "French", ...).
        /// </summary>
        public ApplicationContext(MerlinConnection connection, string loginName, int? groupSequence = null, string language = "English")
        {
            DBManager.ProviderName = connection.Provider;
            DataSourceNames.Register(connection.DSN, connection.DataSource, connection.Catalog);
            this.MerlinConnection = connection;
            this.TrackItLanguage = language;
            this.MetaData = new MMetadataClass(connection.DSN, connection.DataSource, connection.Catalog, connection.SysUsername, connection.SysPassword);
            this.ResourceManager = new ResManager(connection.ConnectionString, language);
            ((MMetadataClass)this.MetaData).Changed += (action, category, param) =>
            {
                if (param != null && param.StartsWith("ssd=ResManager-"))
                    this.ResourceManager.Load();
            };
            this.FeatureManager = new FeatureManager(this);
            this.CurrentUser = this.MetaData.Users.GetUserByName(loginName)
                ?? throw new ArgumentException("Unknown user: " + loginName, nameof(loginName));
            foreach (var group in this.MetaData.Groups)
            {
                if (groupSequence.HasValue ? group.Sequence == groupSequence.Value : group.Members.Contains(this.CurrentUser.Sequence))
                {
                    this.CurrentGroup = group;
                    break;
                }
            }
        }

        public IMMetadata MetaData { get; }
        public ResManager ResourceManager { get; }
        public FeatureManager FeatureManager { get; }
        public MerlinConnection MerlinConnection { get; }
        public IMUser CurrentUser { get; }
        public IMGroup CurrentGroup { get; }
        public string TrackItLanguage { get; }

        /// <summary>
        /// The user's time zone, for showing server (UTC) times; UTC unless a caller sets it.
        /// </summary>
        public TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Utc;
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.DAL.DataAccess
{
    /// <summary>
    /// Product options (rows of NAMSYSOPTIONS: NAME, VALUE, ENABLED) and licence figures. Licence
    /// figures come from the product's licence: none is installed, so they read empty or 0 whatever
    /// is stored, and every licence check refuses.
    /// </summary>
    public class FeatureManager
    {
        private static readonly HashSet<string> LicenceFigures = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "TotalConcurrentSeats", "TotalNamedSeats", "TotalSelfServiceSeats", "LicenseType", "LicenseVersion"
        };

        private readonly ApplicationContext applicationContext;

        public FeatureManager(ApplicationContext applicationContext)
        {
            this.applicationContext = applicationContext;
            this.FeatureInfoObj = new FeatureInfo(applicationContext);
        }

        public FeatureInfo FeatureInfoObj { get; }

        public string LicenseType => "";
        public string LicenseVersion => "";
        public int TotalNamedSeats => 0;
        public int TotalSelfServiceSeats => 0;
        public int ConsumedNamedSeats => 0;
        public int ConsumedSelfServiceSeats => 0;

        /// <summary>
        /// The option's value, or "" when it is not set.
        /// </summary>
        public string getOptionValue(string name)
        {
            if (LicenceFigures.Contains(name))
                return "";

            string value = "";
            DataAccess.ExecuteSqlQuery(this.applicationContext, "SELECT VALUE FROM NAMSYSOPTIONS WHERE NAME = ?NAME",
                new Dictionary<string, object> { { "NAME", name } }, row => { value = Convert.ToString(row.GetValue(0)); return true; });
            return value;
        }

        /// <summary>
        /// Whether the module is left out of this installation: listed (comma separated) in the
        /// option "ExcludedModules". With no licence installed no edition excludes anything more.
        /// </summary>
        public bool isModuleExcluded(int moduleSequence)
        {
            return this.getOptionValue("ExcludedModules").Split(',').Any(s => s.Trim() == moduleSequence.ToString());
        }

        /// <summary>
        /// Whether the field is left out: its module is, or the option "ExcludedFields" lists it
        /// as "module.field".
        /// </summary>
        public bool isFieldExcluded(int moduleSequence, int fieldSequence)
        {
            return this.isModuleExcluded(moduleSequence) || this.getOptionValue("ExcludedFields").Split(',').Contains(moduleSequence + "." + fieldSequence);
        }

        public void setOptionValue(string name, string value)
        {
            this.Write(name, "VALUE", value);
        }

        public bool isOptionEnabled(string name)
        {
            bool enabled = false;
            DataAccess.ExecuteSqlQuery(this.applicationContext, "SELECT ENABLED FROM NAMSYSOPTIONS WHERE NAME = ?NAME",
                new Dictionary<string, object> { { "NAME", name } }, row => { enabled = !row.IsDBNull(0) && Convert.ToInt32(row.GetValue(0)) != 0; return true; });
            return enabled;
        }

        /// <summary>
        /// Enables the option for "1", disables it otherwise.
        /// </summary>
        public void setOptionEnabled(string name, string value)
        {
            this.Write(name, "ENABLED", value == "1" ? 1 : 0);
        }

        private void Write(string name, string column, object value)
        {
            var parameters = new Dictionary<string, object> { { "NAME", name }, { "VALUE", value } };
            using (var db = DataAccess.GetDbManager(this.applicationContext, true))
            {
                if (db.ExecuteNonQuery("UPDATE NAMSYSOPTIONS SET " + column + " = ?VALUE WHERE NAME = ?NAME", parameters) == 0)
                    db.ExecuteNonQuery("INSERT INTO NAMSYSOPTIONS (NAME, " + column + ") VALUES (?NAME, ?VALUE)", parameters);
            }
        }
    }

    /// <summary>
    /// Figures about the running installation.
    /// </summary>
    public class FeatureInfo
    {
        private readonly ApplicationContext applicationContext;

        public FeatureInfo(ApplicationContext applicationContext)
        {
            this.applicationContext = applicationContext;
        }

        /// <summary>
        /// The version of the asset-management database part; "0" when it is not installed.
        /// </summary>
        public string APMDBVersion
        {
            get
            {
                var version = this.applicationContext.MetaData.SysProp["APMDBVersion"];
                return string.IsNullOrEmpty(version) ? "0" : version;
            }
        }

        /// <summary>
        /// How many users hold a session (a row of the user tracking table).
        /// </summary>
        public object GetLoggedInConcurrentUserCount(bool selfService)
        {
            object count = 0;
            DataAccess.ExecuteSqlQuery(this.applicationContext, "SELECT COUNT(*) FROM SMSYSUSERTRACK", null, row => { count = row.GetValue(0); return true; });
            return count;
        }
    }
}

/*
 * Gates a login against the database and license state: it rejects two reserved account codes,
 * checks that a personnel code is active, reports whether certain system processes are running,
 * computes free concurrent seats, flags a license with an empty type or version, turns
 * password-expiry data into an error code and warning text, and stamps the current user's last
 * login time. The two database checks build a connection string from the context's metadata with
 * GetConnectionString and read a single count through DataAccess.ExecuteSqlQuery. All state comes
 * from the ApplicationContext passed to the constructor, and Dispose does nothing, so a using
 * block releases nothing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using MGCResManager;
using NAMMETADATALib;
using SDE.Data;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;

namespace TrackIt.Core.BLL.Login
{
    public class LoginHelper : IDisposable
    {
        #region Property
        private ApplicationContext ApplicationContext { get; set; }
        #endregion //Property

        #region Method
        void IDisposable.Dispose() { }

        public LoginHelper(ApplicationContext applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        /// <summary>
        /// this method checks whether the user is to be blocked
        /// </summary>
        /// <param name="userName">person code taken from login dialog</param>
        /// <returns></returns>
        public bool IsBlockedUser(string userName)
        {
            var isBlocked = false;

            // The comparison ignores case, so "selfservice" is blocked too; any other name,
            // including an empty one, returns false, while a null userName throws.
            if (userName.Equals("SELFSERVICE", StringComparison.OrdinalIgnoreCase) || userName.Equals("SYSTEMACCOUNT", StringComparison.OrdinalIgnoreCase))
            {
                isBlocked = true;
            }
            return isBlocked;
        }

        /// <summary>
        /// this method checks whether the looged in user is inactive or not
        /// </summary>
        /// <returns></returns>
        public bool IsActiveUser(string sUser)
        {
            var isActive = false;
            try
            {
                //remove special chars. only check for an active user
                if (sUser.Contains(";") || sUser.Contains("--"))
                {
                    // Semicolons and double hyphens are removed before quoting, so "ab;c" is
                    // looked up as "abc".
                    sUser = sUser.Replace(";", "").Replace("--", "");
                }
                using (var oSql = ComObjectWrapper.Wrap(new STRINGFORMERLib.SQLFormerClass()))
                {
                    // The result of QuoteString is embedded directly in the query text below with
                    // no further quoting.
                    sUser = oSql.GetObject().QuoteString(sUser);
                }

                var md = ApplicationContext.MetaData;
                // Counts personnel rows with this code whose inactive column is 0; only a count
                // above 0 marks the user active.
                var qsql = $"Select COUNT(SEQUENCE) from \"_SMDBA_\".\"_PERSONNEL_\" where \"CODE\" = {sUser} and \"_INACTIVE_:\"=0";

                DataAccess.ExecuteSqlQuery(md.DSN, GetConnectionString(md),
                    qsql, reader =>
                    {
                        if (reader.GetInt32(0) > 0)
                        {
                            isActive = true;
                        }

                        return true;
                    });
            }
            catch (Exception)
            {
                throw;
            }

            return isActive;
        }

        /// <summary>
        /// this method checks whether the admin is running
        /// </summary>
        /// <returns></returns>
        public bool AreAdminTasksRunning()
        {
            var adminRunning = false;
            try
            {
                var metadata = ApplicationContext.MetaData;
                // True when at least one SMSYSPROCESS row has PROCESSID 1 or 7.
                DataAccess.ExecuteSqlQuery(metadata.DSN, GetConnectionString(metadata), 
                    "Select Count(*) from SMSYSPROCESS where PROCESSID=1 OR PROCESSID=7",
                     reader =>
                     {
                         if (reader.GetInt32(0) > 0)
                         {
                             adminRunning = true;
                         }

                         return true;
                     });
            }
            catch (Exception)
            {
                throw;
            }

            return adminRunning;
        }

        /// <summary>
        /// returns a sql connection string as per the metdata given
        /// </summary>
        /// <param name="metadata"></param>
        /// <returns></returns>
        private string GetConnectionString(IMMetadata metadata)
        {
            // Uses the system credentials from the metadata rather than the user's, and enables
            // MARS so more than one reader can be open on the connection at once.
            return new SqlConnectionStringBuilder
            {
                DataSource = metadata.DataSource,
                InitialCatalog = metadata.Catalog,
                UserID = metadata.GetSysUsername(),
                Password = metadata.GetSysPasswd(metadata.DSN),
                MultipleActiveResultSets = true
            }.ConnectionString;
        }

        public long GetAvailableConcurrentLicense()
        {
            var loggedInUserCount = Convert.ToInt32(ApplicationContext.FeatureManager.FeatureInfoObj.GetLoggedInConcurrentUserCount(false));
            // Free seats are TotalConcurrentSeats minus the logged-in concurrent count; an empty
            // option counts as 0, so with no seats set and 3 users logged in the result is -3, and
            // a non-numeric option makes Convert throw.
            return Convert.ToInt32(ApplicationContext.FeatureManager.getOptionValue("TotalConcurrentSeats") == ""
                    ? "0"
                    : ApplicationContext.FeatureManager.getOptionValue("TotalConcurrentSeats")) - loggedInUserCount;
        }

        public bool IsLicenseCorrupt()
        {
            // Either an empty type or an empty version is enough to report the license as corrupt.
            return ApplicationContext.FeatureManager.LicenseType == ""
                   || ApplicationContext.FeatureManager.LicenseVersion == "";
        }

        /// <summary>
        /// check how many days left for password to expire
        /// </summary>
        public void CheckPwdExpiry(IMUser user, ref int strError, ref string strPasswordWarning, ref bool pwdExpired, bool webapi = false)
        {
            // Users whose password does not expire leave all three ref values untouched.
            if (!user.PwdExpires) return;

            var pwdDaysLeft = user.PwdExpiryDays;
            // Zero or fewer days left sets the error code, the expiry text and the expired flag
            // together.
            if (pwdDaysLeft <= 0)
            {
                strError = 12824; //password expired
                strPasswordWarning = ApplicationContext.ResourceManager.GetLocalizedString(12824, MsgDataType.RESXT);
                pwdExpired = true;
            }
            else if ((pwdDaysLeft != 999999))
            {
                if (user.get_DisplayPwdWarning(pwdDaysLeft))
                {
                    // The webapi flag picks which localized template is used, and the days-left
                    // count fills its first placeholder.
                    strPasswordWarning = string.Format(ApplicationContext.ResourceManager.GetLocalizedString(webapi ? 12848 : 12825, MsgDataType.RESXT), pwdDaysLeft);
                }
            }
        }

        /// <summary>
        /// update last login date time
        /// </summary>
        public void UpdateLastLoginDateTime()
        {
            try
            {
                var userSequence = ApplicationContext.CurrentUser.Sequence;

                // GETUTCDATE stamps the database server's UTC time, not the client's clock.
                var qstr = $@" UPDATE SMSYSUSERDATA SET LASTLOGINDATETIME = GETUTCDATE() WHERE ""SEQUENCE"" = {userSequence}";

                var dbManager = DataAccess.GetDbManager(ApplicationContext,true);
                try
                {
                    dbManager.ExecuteNonQuery(qstr);
                }
                finally
                {
                    // The connection is closed even when the update throws; the outer catch then
                    // discards that error, so the method returns normally on any failure.
                    dbManager?.CloseConnection();
                }
            }
            catch (Exception)
            {
                //ignore if not able to update
            }
        }
        #endregion //Method
    }
}

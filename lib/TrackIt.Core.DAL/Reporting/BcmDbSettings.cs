using NAMWORKLib;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.DAL.Reporting
{
    /// <summary>
    /// Where and as whom the client-management server's database (a SQL Server) is reached.
    /// </summary>
    public class BcmDbSettings
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
    }

    public partial class BcmSqlReportDataSource
    {
        /// <summary>
        /// The settings from the system properties "bcmDbSettings|Server", "|Database", "|User" and
        /// "|Password" (stored encoded, given back decoded).
        /// </summary>
        public static BcmDbSettings GetBcmDbSettings(ApplicationContext applicationContext)
        {
            var sysProps = applicationContext.MetaData.SysProp;
            return new BcmDbSettings
            {
                Server = sysProps["bcmDbSettings|Server"],
                Database = sysProps["bcmDbSettings|Database"],
                User = sysProps["bcmDbSettings|User"],
                Password = new NamWorker().GetWorker2(sysProps["bcmDbSettings|Password"])
            };
        }
    }
}

using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using NAMMETADATALib;
using Newtonsoft.Json;
using TrackIt.Core.BLL.Configuration;
using TrackIt.Core.BLL.DataManager;
using TrackIt.Core.BLL.ExportConfig;
using TrackIt.Core.BLL.ExportTemplate;
using TrackIt.Core.BLL.ImportConfig;
using TrackIt.Core.BLL.MessageTemplate;
using TrackIt.Core.BLL.Notification;
using TrackIt.Core.BLL.Queue;
using TrackIt.Core.BLL.QueueManager;
using TrackIt.Core.BLL.ReportManager;
using TrackIt.Core.BLL.Scheduler;
using TrackIt.Core.BLL.Security;
using TrackIt.Core.BLL.Security.Module;
using TrackIt.Core.BLL.SLA;
using TrackIt.Core.BLL.System;
using TrackIt.Core.Configuration;
using TrackIt.Core.DAL;
using TrackIt.Core.DAL.Common;
using TrackIt.Core.DAL.ExportConfig;
using TrackIt.Core.DAL.ExportTemplate;
using TrackIt.Core.DAL.ImportConfig;
using TrackIt.Core.DAL.MessageTemplate;
using TrackIt.Core.DAL.Notifications;
using TrackIt.Core.DAL.Queue;
using TrackIt.Core.DAL.ReportManager;
using TrackIt.Core.DAL.Scheduler;
using TrackIt.Core.DAL.Security;
using TrackIt.Core.DAL.Security.Module;
using TrackIt.Core.DAL.Sla;
using TrackIt.Core.DAL.System;
using TrackIt.Core.DAL.Task;
using TrackIt.Core.DAL.Workflow;
using TrackIt.Core.DataObjects;
using TrackIt.Core.SDEReportParser;
using TrackIt.Core.Utilities;
using TrackIt.Core.Utilities.WCF;
using TrackIt.Executables.ServiceManagement.Contracts;
using TrackIt.Executables.ServiceManagement.Core;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Framework.ResourceManager;

namespace TrackIt.Core.BLL.Configuration
{
    public partial class Configuration : Component
    {
        public string PersistPurchaseSettings(dynamic jsonPurPropertyConfigInfo)
        {
            long oldVal;
            long newVal = -1;
            string enablePOprefix = jsonPurPropertyConfigInfo["POautoInc"].ToString();
            IMSysProps sysProps = ApplicationContext.MetaData.SysProps;
            string prefix = sysProps.get_SysProp("purchaseOrderSequence")?.ToString();
            string POprefix = sysProps.get_SysProp("purchaseOrderPrefix")?.ToString();
            dynamic sequence = jsonPurPropertyConfigInfo["sequence"]?.ToString();
            dynamic configPosequence = jsonPurPropertyConfigInfo["prefix"]?.ToString();
            bool autoIncEnabled = enablePOprefix == "True";
            // The names are crossed here: prefix holds the stored sequence and is compared,
            // ignoring case, with the requested sequence. This check applies only when
            // auto-increment is on, and the flag counts as on only for the exact text "True".
            dynamic validatePOprefix = autoIncEnabled && string.Compare(prefix, sequence, true) != 0;
            // A changed prefix triggers the check even with auto-increment off.
            if (validatePOprefix || string.Compare(POprefix, configPosequence, true) != 0)
            {
                // If sequence is not a number, oldVal stays 0, so saving then needs a negative
                // newVal.
                long.TryParse(jsonPurPropertyConfigInfo["sequence"].ToString(), out oldVal);
                newVal = GetmaxMaxPOSeq(jsonPurPropertyConfigInfo["prefix"].ToString());
                // The requested number must be strictly above the highest used one. With a highest
                // of 1050, a request for 1051 saves, and a request for 1050 returns "1050".
                if (newVal < oldVal)
                {
                    SavePuchaseSettings(jsonPurPropertyConfigInfo, true);
                    return "True";
                }

                // Callers tell rejection from success by getting a number here instead of "True".
                return Convert.ToString(newVal);
            }

            SavePuchaseSettings(jsonPurPropertyConfigInfo, false);
            return "True";
        }
    }
}

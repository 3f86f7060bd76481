/*
 * Saves purchase order numbering settings read from a dynamic JSON object, after checking them
 * against stored system properties. When the prefix changes, or auto-increment is on and the
 * sequence changes, GetMaxPOSeq supplies the highest sequence already used under the requested
 * prefix. The settings are saved only if the requested sequence is larger than that maximum. The
 * method returns "True" after any save, and otherwise returns the blocking maximum as text.
 */
using System;
using System.ComponentModel;
using System.IO.Compression;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using NAMMETADATALib;
using Newtonsoft.Json;
using TrackIt.Core.BLL.Configuration;
using TrackIt.Core.Configuration;
using TrackIt.Core.DAL;
using TrackIt.Core.Utilities;
using TrackIt.Executables.ServiceManagement.Contracts;
using TrackIt.Executables.ServiceManagement.Core;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.Configuration
{
    public partial class Configuration : Component
    {
        public string PersistPurchaseSettings(dynamic jsonPurPropertyConfigInfo)
        {
            long oldVal;
            long newVal = -1;
            string autoIncrement = jsonPurPropertyConfigInfo["POautoInc"].ToString();
            IMSysProps sysProps = ApplicationContext.MetaData.SysProps;
            string storedSequence = sysProps.get_SysProp("purchaseOrderSequence")?.ToString();
            string storedPrefix = sysProps.get_SysProp("purchaseOrderPrefix")?.ToString();
            dynamic sequence = jsonPurPropertyConfigInfo["sequence"]?.ToString();
            dynamic prefix = jsonPurPropertyConfigInfo["prefix"]?.ToString();
            bool autoIncEnabled = autoIncrement == "True";
            // The stored sequence is compared, ignoring case, with the requested sequence. This
            // check applies only when auto-increment is on, and the flag counts as on only for
            // the exact text "True".
            dynamic sequenceChanged = autoIncEnabled && string.Compare(storedSequence, sequence, true) != 0;
            // The prefix is compared whatever the auto-increment flag says.
            if (sequenceChanged || string.Compare(storedPrefix, prefix, true) != 0)
            {
                // An unparsable sequence leaves oldVal at 0.
                long.TryParse(jsonPurPropertyConfigInfo["sequence"].ToString(), out oldVal);
                newVal = GetMaxPOSeq(jsonPurPropertyConfigInfo["prefix"].ToString());
                // The test is strictly less: requesting 500 against a maximum of 420 saves, but
                // requesting 420 against 420 saves nothing and returns "420".
                if (newVal < oldVal)
                {
                    SavePurchaseSettings(jsonPurPropertyConfigInfo, true);
                    return "True";
                }

                return Convert.ToString(newVal);
            }

            // Nothing relevant changed, so no maximum check runs.
            SavePurchaseSettings(jsonPurPropertyConfigInfo, false);
            return "True";
        }
    }
}

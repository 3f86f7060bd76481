/*
 * Copies purchase-order settings from a dynamic JSON object into the application's system
 * properties, then queues a sync change for system properties. Prefix and sequence are written
 * only when the caller asks; if either differs from the stored value, the stored numeric part is
 * cleared first.
 */
using System;
using TrackIt.Executables.ServiceManagement.Core;
using TrackIt.Framework.ErrorHandling;
using NAMMETADATALib;
using TrackIt.Core.DAL;
using System.Configuration;
using Newtonsoft.Json.Linq;

namespace TrackIt.Core.BLL.Configuration
{
    public partial class Configuration : Component
    {
        private void SavePurchaseSettings(dynamic jsonPurPropertyConfigInfo, bool doSavePrefixAndSequence)
        {
            IMSysProps metadataSysProps = ApplicationContext.MetaData.SysProps as IMSysProps;

            // This comparison has to run before the writes below, because once the new prefix and
            // sequence are stored they would always match.
            if (doSavePrefixAndSequence && (metadataSysProps.get_SysProp("purchaseOrderSequence").ToString() != jsonPurPropertyConfigInfo["sequence"].ToString() || metadataSysProps.get_SysProp("purchaseOrderPrefix").ToString() != jsonPurPropertyConfigInfo["prefix"].ToString()))
            {
                metadataSysProps.set_SysProp("purchaseOrderNumberNumericPart", string.Empty);
            }

            metadataSysProps.set_SysProp("purchaseShipTo", (string)jsonPurPropertyConfigInfo["shipTo"].ToString());
            metadataSysProps.set_SysProp("purchaseBillTo", (string)jsonPurPropertyConfigInfo["billTo"].ToString());
            metadataSysProps.set_SysProp("purchaseOrderIncrement", (string)jsonPurPropertyConfigInfo["POautoInc"].ToString());
            // Unlike the other fields, a missing taxRate key yields an empty string here, because
            // Convert.ToString returns string.Empty for null instead of throwing.
            metadataSysProps.set_SysProp("purchaseTaxRate", (string)Convert.ToString(jsonPurPropertyConfigInfo["taxRate"]));
            if (doSavePrefixAndSequence)
            {
                metadataSysProps.set_SysProp("purchaseOrderSequence", (string)jsonPurPropertyConfigInfo["sequence"].ToString());
                metadataSysProps.set_SysProp("purchaseOrderPrefix", (string)jsonPurPropertyConfigInfo["prefix"].ToString());
            }
            // Runs after every write, whether or not prefix and sequence were saved.
            SyncChanges(new TrackIt.Core.BLL.Common.SyncChangesObject(TrackIt.Core.BLL.Common.SyncAction.Add,
            TrackIt.Core.BLL.Common.SyncCategory.SysProps, "syspropseq={0}", 0));
        }
    }
}

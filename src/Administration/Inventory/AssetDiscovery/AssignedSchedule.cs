/*
 * Reads and saves a discovery schedule through IDiscoveryBase. When a saved schedule is set to run
 * immediately, it also moves the related scan assignment to a waiting status. The file also holds
 * small JSON shapes for scan configurations.
 */
using Newtonsoft.Json;
using System;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    internal class AssignedSchedule
    {
        private int _scheduleId;
        private IDiscoveryBase objDiscoveryBase;

        internal AssignedSchedule(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }
        /// <summary>
        /// The resolver built from "schedule", "total" and "errorCode" is passed in for
        /// deserializing this reply. Returns null without a discovery base.
        /// </summary>
        internal WebResponse<Result<DiscoverySchedule>> GetDiscoveryScheduleDetails(int scheduleID)
        {
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<Result<DiscoverySchedule>>($"schedule/{scheduleID}", WebRequestType.GET, "",
                        new JsonSerializerSettings()
                        {
                            ContractResolver = new DynamicChangePropertyName("schedule", "total", "errorCode")
                        });
            }
            return null;
        }

        /// <summary>
        /// The order matters here. The schedule PUT must come back with an empty ErrorMsg before
        /// the assignment status is posted. When that POST is sent, its response replaces the PUT's
        /// as the return value, so callers see the outcome of the last request. Execution is
        /// matched against "immediate" exactly, case included, whereas DiscoverySchedule.GetState
        /// lowercases it first.
        /// </summary>
        internal WebResponse<OutputResult> SaveDiscoveryScheduleDetails(ScanAssignment objAssignment, int scheduleId, ScheduleAttrs objScheduleAttrs)
        {
            WebResponse<OutputResult> response = null;
            if (objDiscoveryBase != null)
            {
                response = objDiscoveryBase.SendWebRequest<OutputResult>($"schedule/{scheduleId}", WebRequestType.PUT, JsonConvert.SerializeObject(objScheduleAttrs));
                if (string.IsNullOrEmpty(response.ErrorMsg))
                {
                    if (objScheduleAttrs.validity.execution == "immediate")
                    {
                        // A paused assignment becomes assign-waiting, and any other status becomes
                        // reassign-waiting. Convert.ToString on an enum member gives the member's
                        // name, so statuses are compared and sent as those names.
                        StatusValues objStatus = new StatusValues()
                        {
                            status = objAssignment.status == Convert.ToString(ExecutionStatusValue._STATUS_ASSIGNPAUSED_) ? Convert.ToString(ExecutionStatusValue._STATUS_ASSIGNWAITING_) : Convert.ToString(ExecutionStatusValue._STATUS_REASSIGNWAITING_)
                        };
                        return objDiscoveryBase.SendWebRequest<OutputResult>($"discovery/scan/assignment/{objAssignment.assignmentId}", WebRequestType.POST, JsonConvert.SerializeObject(objStatus));
                    }
                }
            }
            return response;
        }
    }

    public class ScanConfigurationAssign
    {
        public int Id { get; set; }
        public int assignmentId { get; set; }
        public string name { get; set; }
    }

    public class ScanConfigurationAttrs : IAttrs
    {
        public string name { get; set; }
        public string notes { get; set; }
    }

    public class ConfigurationResult
    {
        public PutResult configuration { get; set; }
    }
}

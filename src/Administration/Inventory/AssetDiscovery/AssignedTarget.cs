/*
 * Builds and manages scan target lists: it creates a list, assigns it to a scan, reads its
 * members, saves them and deletes one. The DTO classes mirror the JSON the service sends and
 * expects. TargetListMember is the flat form the application works with, and GetAssignedMember
 * turns it into the nested MemberAssign that is sent on save. AssignedTarget sends each request
 * through the IDiscoveryBase from its constructor and returns null when that is missing.
 * CreateNewTargetList chains creation and assignment, so each new scan gets a list of its own.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TrackIt.Core.BLL.Administration.Inventory.Bcm;
using TrackIt.Core.Utilities.Common.Logging;

namespace TrackIt.Core.BLL.Administration.Inventory.AssetDiscovery
{
    public class TargetListAttrs : IAttrs
    {
        public string name { get; set; }
        public string notes { get; set; }
        public List<MemberAttrs> targetMembers { get; set; }
    }

    /// <summary>
    /// Holds one string each for the included and the excluded member of an assignment, filled from
    /// ObjectName and ExcludedMember.
    /// </summary>
    public class MemberAttrs
    {
        public string members { get; set; }
        public string excluded { get; set; }
    }

    public class MemberAssign
    {
        public int assignId { get; set; }
        public MemberAttrs targetMembers { get; set; }
    }

    /// <summary>
    /// Gives the save body its top-level assignIds array.
    /// </summary>
    public class MembersAttrsArray
    {
        public List<MemberAssign> assignIds { get; set; }
    }

    public class AssignValueResult
    {
        public List<MemberAssign> members { get; set; }
    }

    public class PutTargetListResult
    {
        public PutResult targetlist { get; set; }
        public List<MemberAssign> members { get; set; }
    }

    public class TargetListResult
    {
        public PutResult targetlist { get; set; }
        public List<MemberAssign> members { get; set; }
    }

    public class TargetListMember
    {
        public int AssignId { get; set; }
        public string ObjectName { get; set; }
        public string ExcludedMember { get; set; }
        public bool IsGroup { get; set; }
        /// <summary>
        /// Never written when the object is serialized, so this flag does not reach the service in
        /// any request body.
        /// </summary>
        [JsonIgnore]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Copies AssignId, ObjectName and ExcludedMember into the nested wire shape. IsGroup and
        /// IsDeleted are not carried over.
        /// </summary>
        public MemberAssign GetAssignedMember()
        {
            return new MemberAssign()
            {
                assignId = AssignId,
                targetMembers = new MemberAttrs()
                {
                    members = ObjectName,
                    excluded = ExcludedMember
                }
            };
        }
    }

    public class TargetListAssign
    {
        public int id { get; set; }
        public int assignmentId { get; set; }
        public string name { get; set; }
    }

    internal class AssignedTarget
    {
        private IDiscoveryBase objDiscoveryBase;
        internal AssignedTarget(IDiscoveryBase discoveryBase)
        {
            objDiscoveryBase = discoveryBase;
        }

        internal WebResponse<TargetListResult> CreateTargetList(TargetListAttrs objTargetList)
        {
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<TargetListResult>("discovery/target/list", WebRequestType.PUT, JsonConvert.SerializeObject(objTargetList));
            }
            return null;
        }

        /// <summary>
        /// The resolver built from "targetlists", "total" and "errorCode" is passed in for
        /// deserializing this reply.
        /// </summary>
        internal WebResponse<Result<List<TargetListAssign>>> GetAssignedTargetList(int scanId)
        {
            if (objDiscoveryBase != null)
            {
                return objDiscoveryBase.SendWebRequest<Result<List<TargetListAssign>>>($"discovery/scan/{scanId}/target/lists", WebRequestType.GET, "",
                        new JsonSerializerSettings()
                        {
                            ContractResolver = new DynamicChangePropertyName("targetlists", "total", "errorCode")
                        });
            }
            return null;
        }
        internal WebResponse<Result<List<TargetListMember>>> GetTargetListMembers(int targetListId, int offset = 0, int count = 100)
        {
            if (objDiscoveryBase != null)
            {
                // Members come sorted by member ascending, count of them starting at offset, so
                // long lists need repeated calls.
                return objDiscoveryBase.SendWebRequest<Result<List<TargetListMember>>>($"discovery/target/list/{targetListId}/members?sort=member&asc=true&offset={offset}&count={count}", WebRequestType.GET);
            }
            return null;
        }

        internal WebResponse<OperationResult> AssignTargetListToScan(int scanId, int targetListId)
        {
            if (objDiscoveryBase != null)
            {
                // PUT with no body: the scan id and list id in the path are all the service gets
                // to link the two.
                return objDiscoveryBase.SendWebRequest<OperationResult>($"discovery/scan/{scanId}/target/list/{targetListId}", WebRequestType.PUT);
            }
            return null;
        }

        internal WebResponse<AssignValueResult> SaveTargetListMembers(int targetListId, List<MemberAssign> targetListAssignedMemberList)
        {
            if (objDiscoveryBase != null)
            {
                // The list is wrapped in MembersAttrsArray, so the body is an object with an
                // assignIds array rather than a bare array.
                return objDiscoveryBase.SendWebRequest<AssignValueResult>($"discovery/target/list/{targetListId}/members", WebRequestType.PUT, JsonConvert.SerializeObject(new MembersAttrsArray() { assignIds = targetListAssignedMemberList }));
            }
            return null;
        }

        internal WebResponse<OperationResult> DeleteTargetListMember(int targetListId, int memberAssignId)
        {
            if (objDiscoveryBase != null)
            {
                // Removes one member by its assignment id, not by its name.
                return objDiscoveryBase.SendWebRequest<OperationResult>($"discovery/target/list/{targetListId}/members/{memberAssignId}", WebRequestType.DELETE);
            }
            return null;
        }

        /// <summary>
        /// Creates an empty list named after the scan and then assigns it to that scan. The success
        /// flag reflects only the creation step, because the response from the assignment is not
        /// examined. It returns false without a discovery base, and true with targetListId 0 when
        /// the response has neither a result nor an error message.
        /// </summary>
        internal bool CreateNewTargetList(int scanId, out int targetListId)
        {
            bool success = true;
            targetListId = 0;
            // The name ends with an underscore and the scan id, so scan 12 yields a name ending in
            // "_12". The list starts with no members.
            TargetListAttrs objTargetList = new TargetListAttrs()
            {
                name = "Track-It! Scan Target List_" + scanId.ToString(),
                notes = "Scan Target List is Created from Track-It! Application",
                targetMembers = new List<MemberAttrs>()
            };
            WebResponse<TargetListResult> response = CreateTargetList(objTargetList);

            if (response?.Result != null)
            {
                // The new list id is set as the out value before the assignment call, so it is
                // returned even if assigning the list to the scan fails.
                targetListId = response.Result.targetlist.id;
                AssignTargetListToScan(scanId, targetListId);
            }
            else if (response == null || !string.IsNullOrEmpty(response.ErrorMsg))
            {
                success = false;
                Log.Error("An Error occured while create targetlist of scan Id: {0}, Error From WebAPI: {1}", scanId, response?.ErrorMsg);
            }
            return success;
        }

    }
}

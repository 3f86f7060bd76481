/*
 * Agent platforms and rollout states; the state names match ExecutionStatusValue, but numbering
 * here starts at 0 instead of 1.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.AgentRollout
{
    public enum AgentRolloutType
    {
        WINDOWS,
        LINUX_32,
        LINUX_64,
        MAC
    }
    public enum RolloutStatusType
    {
        _STATUS_ASSIGNPAUSED_, //0
        _STATUS_UNASSIGNEDPAUSED_, //1
        _STATUS_ASSIGNWAITING_, //2
        _STATUS_UPDATEWAITING_, //3
        _STATUS_REASSIGNWAITING_, //4
        _STATUS_UNASSIGNWAITING_ //5
    }
}

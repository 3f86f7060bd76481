/*
 * Data holder for a rollout folder's id, name and notes.
 */
namespace TrackIt.Core.BLL.Administration.Inventory.AgentRollout
{
    public class RolloutFolder
    { 
        public int id { get; set; }
        public string name { get; set; }

        public string notes { get; set; }
    }
}

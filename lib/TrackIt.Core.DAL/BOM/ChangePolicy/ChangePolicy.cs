using System;
using System.Collections.Generic;

namespace TrackIt.Core.DAL.BOM.ChangePolicy
{
    /// <summary>
    /// A change policy (module 253): the stages of approval a change goes through.
    /// </summary>
    [Serializable]
    public class ChangePolicy : BOMObject
    {
        public static int ModuleSequence => 253;

        [ModuleField(2)]
        public string Description { get; set; }

        [ModuleField(6)]
        public string Name { get; set; }

        public List<ChangePolicyStage> Stages { get; set; } = new List<ChangePolicyStage>();

        /// <summary>
        /// The stages and approvers to delete when the policy is saved.
        /// </summary>
        public ChangePolicyDeletedObjects DeletedObj { get; set; }
    }

    /// <summary>
    /// A stage of a change policy (module 254).
    /// </summary>
    [Serializable]
    public class ChangePolicyStage : BOMObject
    {
        public static int ModuleSequence => 254;

        [ModuleField(2)]
        public string Name { get; set; }

        [ModuleField(3)]
        public int StageOrder { get; set; }

        [ModuleField(7)]
        public int Seq_Policy { get; set; }

        public List<ChangePolicyStageApprover> StageApprovers { get; set; } = new List<ChangePolicyStageApprover>();
    }

    /// <summary>
    /// An approver of a change policy stage (module 255).
    /// </summary>
    [Serializable]
    public class ChangePolicyStageApprover : BOMObject
    {
        public static int ModuleSequence => 255;

        /// <summary>
        /// The technician who approves.
        /// </summary>
        [ModuleField(2)]
        public int Approver { get; set; }

        [ModuleField(6)]
        public int Seq_Stage { get; set; }
    }

    /// <summary>
    /// Ids of the stages and approvers removed from a policy.
    /// </summary>
    [Serializable]
    public class ChangePolicyDeletedObjects
    {
        public List<int> StageId { get; set; } = new List<int>();
        public List<int> ApproverId { get; set; } = new List<int>();
    }
}

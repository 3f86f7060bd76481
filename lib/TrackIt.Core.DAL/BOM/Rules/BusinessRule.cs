using System;
using System.Collections.Generic;
using NAMMBLLib;

namespace TrackIt.Core.DAL.BOM.Rules
{
    /// <summary>
    /// A business rule (module 50, table NAMSYSMBLRULES). Conditions and Actions are filled only
    /// when the rule is read with its details.
    /// </summary>
    [Serializable]
    public class BusinessRule : BOMObject
    {
        public static int ModuleSequence => 50;

        public enum Fields
        {
            Sequence = 1,
            Name = 2,
            Description = 3,
            ModuleId = 4,
            Method = 5,
            Status = 6,
            DateCreated = 7
        }

        [ModuleField((int)Fields.Name)]
        public string Name { get; set; }

        [ModuleField((int)Fields.Description)]
        public string Description { get; set; }

        [ModuleField((int)Fields.ModuleId)]
        public int ModuleId { get; set; }

        /// <summary>
        /// The save that fires the rule: ML_Create, ML_Update or ML_Delete.
        /// </summary>
        [ModuleField((int)Fields.Method)]
        public string Method { get; set; }

        /// <summary>
        /// 1 enabled, 0 disabled.
        /// </summary>
        [ModuleField((int)Fields.Status)]
        public int Status { get; set; }

        [ModuleField((int)Fields.DateCreated)]
        public DateTime DateCreated { get; set; }

        public IList<IMBLCondition> Conditions { get; set; } = new List<IMBLCondition>();

        public IList<BusinessRuleAction> Actions { get; set; } = new List<BusinessRuleAction>();
    }

    /// <summary>
    /// An action of a business rule, as a caller shows it.
    /// </summary>
    [Serializable]
    public class BusinessRuleAction
    {
        /// <summary>
        /// The action's place in the order the rule runs its actions.
        /// </summary>
        public int ActionSeq { get; set; }
        public string Method { get; set; }
        public int ModuleId { get; set; }
        public string ModuleName { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Who a notification action notifies; null for other actions.
        /// </summary>
        public string NotificationFor { get; set; }
        public Dictionary<string, string> Parameters { get; set; } = new Dictionary<string, string>();
    }
}

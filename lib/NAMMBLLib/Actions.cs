using NAMDATALib;
using NAMMBLPARAMSLib;

namespace NAMMBLLib
{
    /// <summary>
    /// What a rule does when its conditions hold: a method run on a module, with named parameters.
    /// </summary>
    public interface IMBLAction
    {
        void Init(MBLParams objParams);
        string Method { get; set; }

        /// <summary>
        /// The module the action works on: its sequence, or an IMModule when set so.
        /// </summary>
        object Module { get; set; }
        bool Enabled { get; set; }

        /// <summary>
        /// The action's place in the order the rule runs its actions.
        /// </summary>
        int Action_Seq { get; set; }

        /// <summary>
        /// Who a notification action notifies; null for other actions.
        /// </summary>
        object NotificationFor { get; set; }

        /// <summary>
        /// The action's parameters by name (an IMData).
        /// </summary>
        object Params { get; set; }
    }

    public class MBLActionClass : IMBLAction
    {
        /// <summary>
        /// Nothing to set up: the rule reads and writes its actions.
        /// </summary>
        public void Init(MBLParams objParams)
        {
        }

        public string Method { get; set; }
        public object Module { get; set; }
        public bool Enabled { get; set; } = true;
        public int Action_Seq { get; set; }
        public object NotificationFor { get; set; }
        public object Params { get; set; } = new MData();
    }

    /// <summary>
    /// The actions of a rule in their order; indexes start at 0.
    /// </summary>
    public interface IMBLActions
    {
        void Init(MBLParams objParams);
        int Count { get; }
        object this[int index] { get; }
        void Add(IMBLAction action);
    }

    public interface MBLActions : IMBLActions
    {
    }

    public class MBLActionsClass : MBLCollection<IMBLAction>, MBLActions
    {
    }
}

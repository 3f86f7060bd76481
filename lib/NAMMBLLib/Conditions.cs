using System.Collections.Generic;
using NAMMBLPARAMSLib;

namespace NAMMBLLib
{
    /// <summary>
    /// One operand of a condition: a field of the triggering record such as "{TR,Priority}", or a
    /// value.
    /// </summary>
    public interface IMBLExpression
    {
        void Init(MBLParams objParams);
        string Value { get; set; }
    }

    public class MBLExpressionClass : IMBLExpression
    {
        /// <summary>
        /// Nothing to set up: the rule reads and writes its expressions.
        /// </summary>
        public void Init(MBLParams objParams)
        {
        }

        public string Value { get; set; }
    }

    /// <summary>
    /// A test of a rule: Operand1 compared with Operand2 (both IMBLExpression), joined to the next
    /// condition by LogicalOp.
    /// </summary>
    public interface IMBLCondition
    {
        void Init(MBLParams objParams);
        object Operand1 { get; set; }
        object Operand2 { get; set; }
        int LogicalOp { get; set; }
        int ComparisonOp { get; set; }
    }

    public class MBLConditionClass : IMBLCondition
    {
        /// <summary>
        /// Nothing to set up: the rule reads and writes its conditions.
        /// </summary>
        public void Init(MBLParams objParams)
        {
        }

        public object Operand1 { get; set; }
        public object Operand2 { get; set; }
        public int LogicalOp { get; set; }
        public int ComparisonOp { get; set; }
    }

    /// <summary>
    /// The conditions of a rule in their order; indexes start at 0.
    /// </summary>
    public interface IMBLConditions
    {
        void Init(MBLParams objParams);
        int Count { get; }
        object this[int index] { get; }
        void Add(IMBLCondition condition);
    }

    public interface MBLConditions : IMBLConditions
    {
    }

    public class MBLConditionsClass : MBLCollection<IMBLCondition>, MBLConditions
    {
    }

    /// <summary>
    /// A rule's conditions or actions in their order.
    /// </summary>
    public abstract class MBLCollection<T>
    {
        private readonly List<T> items = new List<T>();

        /// <summary>
        /// Nothing to set up: the rule fills its collections.
        /// </summary>
        public void Init(MBLParams objParams)
        {
        }

        public int Count => this.items.Count;

        public object this[int index] => this.items[index];

        public void Add(T item)
        {
            this.items.Add(item);
        }
    }
}

using System;

namespace TrackIt.Core.DAL.BOM.Solutions
{
    /// <summary>
    /// Field sequences of the knowledge-base solution module.
    /// </summary>
    public enum SolutionFieldIdentifier
    {
        SOLUTION_ID = 1,
        SOLUTION_SEQ_TOPIC = 4,
        IS_PRIVATE = 5,
        _INACTIVE_ = 6,
        LAST_MODIFIED = 7,
        RATING = 9,
        SOLUTION_COMMENT_COUNT = 10
    }

    /// <summary>
    /// A knowledge-base solution (module 941). Its rating and comment count are worked out from
    /// the requesters' ratings and comments (<see cref="SolutionDetail"/>).
    /// </summary>
    [Serializable]
    public class Solution : BOMObject
    {
        public static int ModuleSequence => 941;

        [ModuleField((int)SolutionFieldIdentifier.SOLUTION_ID)]
        public int Sequence { get; set; }

        [ModuleField(2)]
        public string Summary { get; set; }

        [ModuleField(3)]
        public string Answer { get; set; }

        [ModuleField((int)SolutionFieldIdentifier.SOLUTION_SEQ_TOPIC)]
        public int TopicSequence { get; set; }

        [ModuleField((int)SolutionFieldIdentifier.IS_PRIVATE)]
        public bool IsPrivate { get; set; }

        [ModuleField((int)SolutionFieldIdentifier._INACTIVE_)]
        public bool InActive { get; set; }

        [ModuleField((int)SolutionFieldIdentifier.LAST_MODIFIED)]
        public DateTime LastModified { get; set; }

        [ModuleField(8)]
        public string LastModifiedBy { get; set; }

        /// <summary>
        /// The average rating the requesters gave.
        /// </summary>
        [ModuleField((int)SolutionFieldIdentifier.RATING)]
        public int Rating { get; set; }

        [ModuleField((int)SolutionFieldIdentifier.SOLUTION_COMMENT_COUNT)]
        public double CommentCount { get; set; }

        [ModuleField(11)]
        public int RelevanceCount { get; set; }

        /// <summary>
        /// The name of the solution's topic.
        /// </summary>
        [ModuleField(12)]
        public string CategoryName { get; set; }
    }

    /// <summary>
    /// Field sequences of the solution detail module.
    /// </summary>
    public enum SolutionDetailFieldIdentifier
    {
        SOLUTION_ID = 2,
        REQUESTOR_ID = 3
    }

    /// <summary>
    /// A requester's rating of and comment on a solution (module 942).
    /// </summary>
    [Serializable]
    public class SolutionDetail : BOMObject
    {
        public static int ModuleSequence => 942;

        [ModuleField((int)SolutionDetailFieldIdentifier.SOLUTION_ID)]
        public int SolutionId { get; set; }

        [ModuleField((int)SolutionDetailFieldIdentifier.REQUESTOR_ID)]
        public int RequestorId { get; set; }

        [ModuleField(4)]
        public int Rating { get; set; }

        [ModuleField(5)]
        public string Comment { get; set; }
    }

    /// <summary>
    /// A knowledge-base topic: its sequence and name.
    /// </summary>
    [Serializable]
    public class SolutionTopic
    {
        public SolutionTopic(int sequence, string name)
        {
            this.Sequence = sequence;
            this.Name = name;
        }

        public int Sequence { get; }

        public string Name { get; }
    }
}

using System;

namespace TrackIt.Core.DAL.BOM.ChangeManagement
{
    /// <summary>
    /// Fields of the change approval module.
    /// </summary>
    public enum ChangeModuleField
    {
        work_approval_sequence = 1,
        work_approval_req = 6,
        work_approval_decision_date = 8,
        work_approval_decision = 19
    }

    /// <summary>
    /// Fields of the approval review module.
    /// </summary>
    public enum ApprovalReviewModuleField
    {
        wkapr_comments_sequence = 1,
        wkapr_comments_approval = 2,
        wkapr_comments_id = 3,
        wkapr_comments_entry_date = 4,
        wkapr_comments_text = 5
    }

    /// <summary>
    /// A change (module 250); its ticket is the incident that links to it.
    /// </summary>
    [Serializable]
    public class Change : BOMObject
    {
        public static int ModuleSequence => 250;

        [ModuleField(2)]
        public string Summary { get; set; }

        [ModuleField(3)]
        public string Status { get; set; }

        [ModuleField(24)]
        public DateTime? DueDate { get; set; }
    }

    /// <summary>
    /// An approval asked of an approver for a change (module 251).
    /// </summary>
    [Serializable]
    public class ChangeApproval : BOMObject
    {
        public static int ModuleSequence => 251;

        [ModuleField((int)ChangeModuleField.work_approval_req)]
        public int ChangeId { get; set; }

        [ModuleField(7)]
        public string Approver { get; set; }

        /// <summary>
        /// When the approver decided, in server time (UTC) as stored.
        /// </summary>
        [ModuleField((int)ChangeModuleField.work_approval_decision_date)]
        public DateTime? Decision_Date { get; set; }

        [ModuleField((int)ChangeModuleField.work_approval_decision)]
        public string Decision { get; set; }
    }

    /// <summary>
    /// A comment written on a change approval (module 252).
    /// </summary>
    [Serializable]
    public class ChangeApprovalReview : BOMObject
    {
        public static int ModuleSequence => 252;

        [ModuleField((int)ApprovalReviewModuleField.wkapr_comments_approval)]
        public int ApprovalId { get; set; }

        /// <summary>
        /// The requester who wrote the comment.
        /// </summary>
        [ModuleField((int)ApprovalReviewModuleField.wkapr_comments_id)]
        public int RequestorId { get; set; }

        [ModuleField((int)ApprovalReviewModuleField.wkapr_comments_entry_date)]
        public DateTime? EntryDate { get; set; }

        [ModuleField((int)ApprovalReviewModuleField.wkapr_comments_text)]
        public string Comments { get; set; }
    }
}

/*
 * Reads and saves change records, their approvals and approval reviews, and finds the help desk
 * ticket linked to a change. Lookups get field names with GetModuleField, build filter strings,
 * and call RetrieveObject or RetrieveObjects on the inherited DataAccess; saves go straight to
 * PersistObject. Reviews for a change are found in two steps: GetApprovalsList collects the ids of
 * the change's approvals, and the reviews are then filtered to those ids. The private retrieval
 * helpers rethrow a ChangeManagementException as a new one with an approval error code, while
 * exceptions of any other type pass through unchanged.
 */
namespace TrackIt.Core.BLL.ChangeManagement
{
    using NAMDATALib;
    using NAMMETADATALib;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using TrackIt.Core.DAL.BOM;
    using TrackIt.Core.DAL.BOM.Administration;
    using TrackIt.Core.DAL.BOM.ChangeManagement;
    using TrackIt.Core.DAL.BOM.HelpDesk;
    using TrackIt.Core.DAL.DataAccess;
    using TrackIt.Core.Utilities.Common;
    using TrackIt.Framework.ErrorHandling;

    public class ChangeManagement : Component
    {
        public const string ApprovalIdFieldSequence = "1";

        public const string ApprovalChangeSummaryFieldSequence = "17";

        public const string ApprovalDecisionFieldSequence = "19";

        public const string ApprovalChangeIdSequence = "6";

        public const string ChangeIdFieldSequence = "1";

        public const string ChangeDueDateFieldSequence = "24";

        public const string ApprovalChangeStatusDescriptionFieldSequence = "23";

        public const string ApprovalDecisionDateFieldSequence = "8";

        public const string ApprovalStatusState = "20";

        #region Constructors

        public ChangeManagement(ApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        #endregion

        public ChangeApproval PersistChangeApproval(ChangeApproval changeApproval, MData vParams = null, MData vOptions = null)
        {
            return this.DataAccess.PersistObject<ChangeApproval>(changeApproval, vParams, vOptions);
        }

        public Change PersistChange(Change change, MData vParams = null, MData vOptions = null)
        {
            return this.DataAccess.PersistObject<Change>(change, vParams, vOptions);
        }

        /// <summary>
        /// Filters on the work_approval_sequence field. Through GetApproval, a decision date that
        /// is set comes back already converted to client time.
        /// </summary>
        public ChangeApproval GetApprovalById(int id, DataAccess.RetrieveContext context = null)
        {
            IMField approvalIdField = this.GetModuleField<ChangeApproval>((int)ChangeModuleField.work_approval_sequence);
            return this.GetApproval(string.Format(DataAccess.FilterFormat, approvalIdField.name, id), context);
        }

        /// <summary>
        /// Gets the change for provided id.
        /// </summary> 
        /// <param name="id">The id.</param>
        /// <param name="context">The context.</param>
        /// <returns>The change.</returns>
        public Change GetChangeDetails(int id, DataAccess.RetrieveContext context = null)
        {
            // Unlike the other lookups, this one passes the id straight to RetrieveObject without
            // building a filter.
            return this.DataAccess.RetrieveObject<Change>(id, context);
        }

        /// <summary>
        /// Retrieves the linkedTicketId
        /// </summary>
        /// <param name="id">change sequence number.</param>
        /// <see cref="TrackIt.Core.BLL.HelpDesk.HelpDesk.GetIncidentFromChange"/>
        /// <returns>the linked TicketId</returns>
        public int GetLinkedTicketId(int id)
        {
            Incident linkedTicketForChange;
            // Starts at 0, so a change with no linked incident returns 0; callers have to read 0
            // as meaning no ticket.
            int incidentId = 0;
            //Service call to get linked ticket for given changeId.
            using var helpDeskService = new HelpDesk.HelpDesk(this.ApplicationContext);
            // A null result means no incident is linked and leaves incidentId at 0. The HelpDesk
            // component is disposed when the method returns.
            linkedTicketForChange = helpDeskService.GetIncidentFromChange(id, false, null);
            if (linkedTicketForChange != null)
            {
                //if ticket is linked for change, set the linked incident id from it's id. 
                incidentId = linkedTicketForChange.Id;
            }

            return incidentId;
        }

        /// <summary>
        /// Returns the incident itself rather than its id, so the result can be null when nothing
        /// is linked.
        /// </summary>
        public Incident GetLinkedTicketByChangeId(int id)
        {
            //Service call to get linked ticket for given changeId.
            using var helpDeskService = new HelpDesk.HelpDesk(this.ApplicationContext);
            return helpDeskService.GetIncidentFromChange(id, false, null);
        }

        /// <summary>
        /// Gets approval comments for provided changeId.
        /// </summary>
        /// <param name="changeId">change id</param>
        /// <param name="reqId">record id</param>
        /// <param name="context">The context.</param>
        public IList<DAL.BOM.ChangeManagement.ChangeApprovalReview> GetAllApprovalReviewsByChangeId(int changeId, int? reqId = null, DataAccess.RetrieveContext context = null)
        {
            IMField approvalChangeIdField = this.GetModuleField<ChangeApproval>((int)ChangeModuleField.work_approval_req);
            // First step: collect the ids of every approval whose request field equals changeId.
            IList<int> approvals = this.GetApprovalsList(string.Format(DataAccess.FilterFormat, approvalChangeIdField.name, changeId), context);
            if (approvals.Count == 0)
                return new List<DAL.BOM.ChangeManagement.ChangeApprovalReview>();

            IMField reviewApprovalIdField = this.GetModuleField<DAL.BOM.ChangeManagement.ChangeApprovalReview>((int)ApprovalReviewModuleField.wkapr_comments_approval);
            IMField reviewIdField = this.GetModuleField<DAL.BOM.ChangeManagement.ChangeApprovalReview>((int)ApprovalReviewModuleField.wkapr_comments_id);
            string reviewEntryDateField = this.GetModuleField<DAL.BOM.ChangeManagement.ChangeApprovalReview>((int)ApprovalReviewModuleField.wkapr_comments_entry_date).name;

            // Example: approvals 4 and 9 give the IN list "4,9". A change with no approvals has
            // returned its empty list above.
            string filter = string.Format(InFilterFormat, reviewApprovalIdField.name, string.Join(",", approvals));

            // When reqId is given, the approval-id IN condition is ANDed with a match on the
            // review's comments id field. Without it, every review of those approvals is returned.
            if (reqId != null)
            {
                filter = string.Format(AndFilterFormat, filter, string.Format(DataAccess.FilterFormat, reviewIdField.name, reqId));
            }

            // Newest reviews come first.
            filter += string.Format(OrderByFormatDescending, reviewEntryDateField);
            return this.GetAllApprovalReviews(filter, context);
        }

        /// <summary>
        /// Gets change approval comment of specified id
        /// </summary>
        /// <param name="commentId">review id</param>
        /// <param name="context">The context.</param>
        /// <returns>ChangeApprovalComments one comment for the specified id</returns>
        /// <exception cref="ChangeManagementException">An error occurred while getting change comments list.</exception>
        public DAL.BOM.ChangeManagement.ChangeApprovalReview GetApprovalReviewById(int commentId, DataAccess.RetrieveContext context = null)
        {
            // Matches on the review's sequence field, not the comments id field that reqId uses
            // above, so the two ids are not interchangeable.
            IMField reviewIdField = this.GetModuleField<DAL.BOM.ChangeManagement.ChangeApprovalReview>((int)ApprovalReviewModuleField.wkapr_comments_sequence);

            string filter = string.Format(DataAccess.FilterFormat, reviewIdField.name, commentId);
            return this.GetApprovalReview(filter, context);
        }

        private IList<DAL.BOM.ChangeManagement.ChangeApprovalReview> GetAllApprovalReviews(string filter, DataAccess.RetrieveContext context = null)
        {
            // Only a ChangeManagementException is caught and replaced by one with
            // FetchApprovalError. The caught exception goes into the new exception's parameters
            // list, and other exceptions reach the caller as thrown.
            IList<DAL.BOM.ChangeManagement.ChangeApprovalReview> changeApprovalReviews = null;
            try
            {
                changeApprovalReviews = this.DataAccess.RetrieveObjects<DAL.BOM.ChangeManagement.ChangeApprovalReview>(filter, context);
            }
            catch (ChangeManagementException exception)
            {
                throw new ChangeManagementException(ChangeManagementErrorCode.FetchApprovalError, exception);
            }

            return changeApprovalReviews;
        }

        private DAL.BOM.ChangeManagement.ChangeApprovalReview GetApprovalReview(string filter, DataAccess.RetrieveContext context = null)
        {
            // Same wrapping as GetAllApprovalReviews; a null from RetrieveObject is returned as
            // is.
            DAL.BOM.ChangeManagement.ChangeApprovalReview changeApprovalReview = null;
            try
            {
                changeApprovalReview = this.DataAccess.RetrieveObject<DAL.BOM.ChangeManagement.ChangeApprovalReview>(filter, context);
            }
            catch (ChangeManagementException exception)
            {
                throw new ChangeManagementException(ChangeManagementErrorCode.FetchApprovalError, exception);
            }

            return changeApprovalReview;
        }

        private ChangeApproval GetApproval(string filter, DataAccess.RetrieveContext context = null)
        {
            ChangeApproval changeApproval = null;
            try
            {
                changeApproval = this.DataAccess.RetrieveObject<ChangeApproval>(filter, context);
                if (changeApproval != null)
                {
                    // Decision_Date is nullable, so only a set value is converted. It is turned
                    // into text and parsed back to a DateTime before ToClientDateTime, and both of
                    // those steps use the current culture's date format.
                    if (changeApproval.Decision_Date.HasValue)
                    {
                        changeApproval.Decision_Date = this.DataAccess.ToClientDateTime(DateTime.Parse(changeApproval.Decision_Date.ToString()));
                    }
                }

                return changeApproval;
            }
            catch (ChangeManagementException exception)
            {
                throw new ChangeManagementException(ChangeManagementErrorCode.FetchApprovalError, exception);
            }
        }

        private IList<int> GetApprovalsList(string filter, DataAccess.RetrieveContext context = null)
        {
            // Keeps only the ids, because the caller needs them only for an IN list. An empty
            // result gives an empty list, not null.
            List<int> changeApprovalList = new List<int>();
            try
            {
                foreach (ChangeApproval changeApproval in this.DataAccess.RetrieveObjects<ChangeApproval>(filter, context))
                {
                    changeApprovalList.Add(changeApproval.Id);
                }

                return changeApprovalList;
            }
            catch (ChangeManagementException exception)
            {
                // Uses FetchApprovalsError here, which separates a failed list fetch from the
                // single-record fetches.
                throw new ChangeManagementException(ChangeManagementErrorCode.FetchApprovalsError, exception);
            }
        }
    }
}

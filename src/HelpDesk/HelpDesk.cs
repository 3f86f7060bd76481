/*
 * Business layer for help desk incidents and assignments, built on Component. Each lookup resolves
 * a module field's column name through GetModuleField, formats a filter of the form quoted name =
 * value, and hands it to DataAccess for retrieval, persistence or creation. Retrieval can
 * optionally lock the object and releases that lock again if anything fails. The persist methods
 * either unlock the saved copy or carry the caller's lock state over to it. Self-service callers
 * get details screened against the support actions from the Administration controller, and the
 * copy methods chain retrieval, Clone and persist, passing the source id in an MData parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using NAMMETADATALib;

using TrackIt.Core.BLL.Administration;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.DAL.BOM.Common;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.DAL.BOM.HelpDesk;
using TrackIt.Core.DAL.Provider.HelpDesk;
using TrackIt.Core.Utilities.Common;
using TrackIt.Framework.ErrorHandling;

using MetadataController = TrackIt.Core.BLL.Administration.Administration;
using NAMDATALib;

namespace TrackIt.Core.BLL.HelpDesk
{
    /// <summary>
    /// Provides HelpDesk related functionality.
    /// </summary>
    public class HelpDesk : Component
    {
        #region constant

        /// <summary>
        /// CreatedDate field sequence constant.
        /// </summary>
        public const string CreatedDateFieldSequence = "12";

        /// <summary>
        /// Id field sequence constant.
        /// </summary>
        public const string IdFieldSequence = "1";

        /// <summary>
        /// Summary field sequence constant.
        /// </summary>
        public const string SummaryFieldSequence = "22";

        /// <summary>
        /// RequestorName field sequence constant.
        /// </summary>
        public const string RequestorNameFieldSequence = "149";

        /// <summary>
        /// Status field sequence constant.
        /// </summary>
        public const string StatusFieldSequence = "96";

        /// <summary>
        /// State field sequence constant.
        /// </summary>
        public const string StateFieldSequence = "9";

        /// <summary>
        /// ClosedDate field sequence constant.
        /// </summary>
        public const string ClosedDateFieldSequence = "18";



        #endregion


        #region Constructor


        /// <summary>
        /// The context is kept by the Component base and read back as ApplicationContext when the
        /// Administration controller is created for self-service filtering.
        /// </summary>
        public HelpDesk(ApplicationContext applicationContext) : base(applicationContext) { }

        #endregion



        #region Incident CRUD

        /// <summary>
        /// Looks the incident up by its id column. For an id of 42 the filter is the quoted
        /// id-field name followed by = 42, and the private string overload performs the retrieval
        /// and the optional lock.
        /// </summary>
        public Incident GetIncident(int id, bool lockIncident = false, DataAccess.RetrieveContext context = null)
        {
            var incidentModuleIdField = this.GetModuleField<Incident>(Incident.IdField);

            return this.GetIncident(
                string.Format("\"{0}\" = {1}", incidentModuleIdField.name, id), lockIncident, context);
        }

        /// <summary>
        /// Gets an incident that is linked to a change 
        /// </summary>
        /// <param name="id">The id of the object to be retrieved.</param>
        /// <returns>The an incident that is linked to a change.</returns>
        public Incident GetIncidentFromChange(int id, bool lockIncident = false, DataAccess.RetrieveContext context = null)
        {
            // Same lookup as GetIncident but matched on the incident's link-id column, so id is
            // compared with the value stored in that column rather than with the incident's own
            // id.
            var incidentModuleIdField = this.GetModuleField<Incident>(Incident.LinkIdField);

            return this.GetIncident(
                string.Format("\"{0}\" = {1}", incidentModuleIdField.name, id), lockIncident, context);
        }

        /// <summary>
        /// Returns an incident with the specified filter criteria
        /// </summary>
        /// <param name="filter">The filter that will return unique results.</param>
        /// <returns>The incident matching the filter.</returns>
        private Incident GetIncident(string filter, bool lockIncident = false, DataAccess.RetrieveContext context = null)
        {
            // Declared outside the try so the catch block can tell whether an object was
            // retrieved, and possibly locked, before the failure.
            Incident result = null;
            try
            {
                result = DataAccess.RetrieveObject<Incident>(filter, context);

                if (lockIncident)
                {
                    // The outcome of LockObject is read from the object's WasLocked flag rather
                    // than from a return value, which is why the flag is tested next.
                    DataAccess.LockObject(result);

                    if (!result.WasLocked)
                    {
                        // A failed lock becomes an IncidentLockingException carrying the current
                        // LockedBy, so callers can report who holds the lock. The catch below also
                        // sees this exception, but because WasLocked is false no unlock is
                        // attempted.
                        throw new IncidentLockingException(HelpDeskErrorCode.IncidentCouldNotBeLockedError)
                        {
                            LockedBy = result.LockedBy
                        };
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // If we were requested to lock the incident and we were able to lock it
                // then we must unlock it to avoid leaving invalid locks behind.
                if (lockIncident && result != null && result.WasLocked)
                {
                    DataAccess.UnlockObject(result);
                }

                // A bare throw rethrows the original exception with its stack trace once the
                // cleanup is done.
                throw;
            }
        }

        #endregion


        #region Assignment CRUD 

        /// <summary>
        /// Builds the same id-equals filter as GetIncident, on the assignment's id column, and
        /// delegates to the public string overload.
        /// </summary>
        public Assignment GetAssignment(int id, bool lockIncident = false, DataAccess.RetrieveContext context = null)
        {
            var assignmentModuleIdField = this.GetModuleField<Assignment>(Assignment.IdField);

            return this.GetAssignment(string.Format("\"{0}\" = {1}", assignmentModuleIdField.name, id), lockIncident, context);
        }

        /// <summary>
        /// Unlike the incident version, this filter overload is public, so callers can pass any
        /// filter; RetrieveObject returns a single assignment for it. A failed lock raises
        /// IncidentLockingException with the incident error code. The catch releases a lock only
        /// when one was actually obtained.
        /// </summary>
        public Assignment GetAssignment(string filter, bool lockIncident = false, DataAccess.RetrieveContext context = null)
        {
            Assignment result = null;
            try
            {
                result = DataAccess.RetrieveObject<Assignment>(filter, context);

                if (lockIncident)
                {
                    DataAccess.LockObject(result);

                    if (!result.WasLocked)
                    {
                        throw new IncidentLockingException(HelpDeskErrorCode.IncidentCouldNotBeLockedError)
                        {
                            LockedBy = result.LockedBy
                        };
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // If we were requested to lock the incident and we were able to lock it
                // then we must unlock it to avoid leaving invalid locks behind.
                if (lockIncident && result != null && result.WasLocked)
                {
                    DataAccess.UnlockObject(result);
                }

                throw;
            }
        }
        #endregion


        #region Save Incident, Assignment and Closures
        /// <summary>
        ///  Saves an incident though the _IncidentDataAccess_ and returns a copy of the persisted object.
        /// </summary>
        /// <param name="incident">The Incident object to save.</param>
        /// <param name="vParams">_[optional]_ the MData object containing parameters on how to save the o_bject.</param>
        /// <param name="vOptions">_[optional]_ the MData object containing options on how to save the object.</param>
        /// <param name="mergeDataObject">The data object containing values that need to be merged into _object_ before saving the specified object. Defaults to null. If null then no merging occurs.</param>
        /// <param name="unlockIncident">Whether the persisted incident is unlocked after saving.</param>
        /// <returns>A new copy of Incident containing the specified object specified updated with the latest value as they were actually persisted.</returns>
        public Incident PersistIncident(Incident incident, MData vParams = null, MData vOptions = null, DataObject mergeDataObject = null, bool unlockIncident = false)
        {
            // PersistObject returns a freshly loaded copy, not the argument, so any lock
            // bookkeeping must be applied to that copy. A null result skips both the unlock and
            // the lock-state copy and is returned as is.
            var persistedIncident = DataAccess.PersistObject(incident, vParams, vOptions, mergeDataObject);
            if (persistedIncident != null)
            {
                if (unlockIncident)
                {
                    // Pairs with a retrieval made with lockIncident true. After this call the
                    // returned incident is released, and the lock fields of the original argument
                    // are not copied.
                    DataAccess.UnlockObject(persistedIncident);
                }
                else
                {
                    // Since the incident returned is a newly loaded incident, the lock data must be copied
                    // from the Incident argument to keep track of the object's lock status.
                    persistedIncident.WasLocked = incident.WasLocked;
                    persistedIncident.WasAlreadyLockedBySelf = incident.WasAlreadyLockedBySelf;
                    persistedIncident.LockedBy = incident.LockedBy;
                }
            }


            return persistedIncident;
        }

        /// <summary>
        /// Matches assignments on their link-id column, the same field
        /// GetLinkedOpenAssignmentsCount uses, but with no state condition, so assignments in any
        /// state are returned.
        /// </summary>
        public IList<Assignment> GetLinkedAssignments(int ticketId)
        {

            var assignmentTicketLinkId = this.GetModuleField<Assignment>(Assignment.LinkIdField).name;

            var filter = string.Format(@"""{0}"" = {1}", assignmentTicketLinkId, ticketId);

            return DataAccess.RetrieveObjects<Assignment>(filter);
        }

        public Assignment PersistAssignment(Assignment assignment, MData vParams = null,
           MData vOptions = null, DataObject mergeDataObject = null, bool unlockAssignment = false)
        {
            // Same flow as PersistIncident: on a non-null result, either unlock the saved copy or
            // copy WasLocked, WasAlreadyLockedBySelf and LockedBy from the argument so the
            // caller's lock stays tracked.
            var persistedAssignment = DataAccess.PersistObject(assignment, vParams, vOptions, mergeDataObject);

            if (persistedAssignment != null)
            {
                if (unlockAssignment)
                {
                    DataAccess.UnlockObject(persistedAssignment);
                }
                else
                {
                    // Since the assignment returned is a newly loaded assignment, the lock data must be copied
                    // from the Assignment argument to keep track of the object's lock status.
                    persistedAssignment.WasLocked = assignment.WasLocked;
                    persistedAssignment.WasAlreadyLockedBySelf = assignment.WasAlreadyLockedBySelf;
                    persistedAssignment.LockedBy = assignment.LockedBy;
                }
            }

            return persistedAssignment;
        }

        /// <summary>
        /// Creates an incident detail to the incident.
        /// </summary>
        /// <param name="incidentDetail">Incident detail entry.</param>
        /// <param name="vParams">_[optional]_ the MData object containing parameters on how to save the o_bject.</param>
        /// <param name="vOptions">_[optional]_ the MData object containing options on how to save the object.</param>
        /// <returns></returns>
        public IncidentDetail PersistIncidentDetail(IncidentDetail incidentDetail, MData vParams = null, MData vOptions = null)
        {
            // Saves through PersistObject with no merge object and no lock handling, returning the
            // copy that PersistObject gives back.
            return DataAccess.PersistObject<IncidentDetail>(incidentDetail, vParams, vOptions);
        }


        /// <summary>
        /// Creates an assignment detail to the assignment.
        /// </summary>
        /// <param name="assignmentDetail">Assignment detail entry.</param>
        /// <param name="vParams">_[optional]_ the MData object containing parameters on how to save the o_bject.</param>
        /// <param name="vOptions">_[optional]_ the MData object containing options on how to save the object.</param>
        /// <returns></returns>
        public AssignmentDetail PersistAssignmentDetail(AssignmentDetail assignmentDetail, MData vParams = null, MData vOptions = null)
        {
            // Calls CreateObject rather than PersistObject, so the data layer's create path is
            // always taken for assignment details.
            return DataAccess.CreateObject<AssignmentDetail>(assignmentDetail, vParams, vOptions);
        }
        #endregion


        #region Retrieve Incident Lists

        public IList<IncidentDetail> GetIncidentDetails(int incidentId, bool displayInSelfService = false)
        {
            // Three columns are resolved: the parent id that ties details to the incident, the
            // filtered flag, and the creation date used for sorting.
            var incidentTransDescriptionParentField = this.GetModuleField<IncidentDetail>(IncidentDetail.ParentIdField).name;
            var creationDateField = this.GetModuleField<IncidentDetail>(IncidentDetail.CreationDateField).name;
            var filteredMemoField = this.GetModuleField<IncidentDetail>(IncidentDetail.FilteredField).name;

            // For incident 42 this ANDs parent id = 42 with filtered flag = 0, so only details
            // whose filtered flag is 0 are returned.
            var filter = string.Format(AndFilterFormat,
                string.Format(@"""{0}"" = {1}", incidentTransDescriptionParentField, incidentId),
                string.Format(@"""{0}"" = {1}", filteredMemoField, 0));

            // The descending order clause is appended after the conditions, so the most recently
            // created detail comes first.
            filter += string.Format(OrderByFormatDescending, creationDateField);

            var details = DataAccess.RetrieveObjects<IncidentDetail>(filter);
            if (displayInSelfService)
            {
                // The Administration controller is created only for self-service requests and is
                // disposed by the using block once the filtering is done.
                using (var admin = new MetadataController(this.ApplicationContext))
                {
                    // Support actions are loaded once per call, and each detail's Action is then
                    // matched against their ids.
                    var actions = admin.FindSupportActions(true);
                    // Because && binds tighter than ||, a detail passes when it is neither system
                    // nor private, or when it is system and its Action matches a support action
                    // id. A non-system private detail is dropped, while a system detail with a
                    // matching action is kept even if it is flagged private.
                    details = details.Where(detail => !detail.IsSystem && !detail.IsPrivate
                        || (detail.IsSystem && actions.FirstOrDefault(action => action.Id == detail.Action) != null)).ToList();
                }
            }

            return details;
        }

        /// <summary>
        /// Applies the same visibility rule as GetIncidentDetails to a single detail, returning
        /// null when a self-service user may not see it.
        /// </summary>
        public IncidentDetail GetIncidentDetail(int id, bool displayInSelfService = false)
        {
            var incidentDetailIdField = this.GetModuleField<IncidentDetail>(IncidentDetail.IdField);

            var detail = DataAccess.RetrieveObject<IncidentDetail>(
                string.Format(@"""{0}"" = {1}", incidentDetailIdField.name, id));

            // A detail that was not found stays null, and support actions are not loaded for it.
            if (detail != null && displayInSelfService)
            {
                // System details are judged only by whether their Action is among the support
                // actions; IsPrivate is not checked for them, which matches the list rule.
                if (detail.IsSystem)
                {
                    using (var admin = new MetadataController(this.ApplicationContext))
                    {
                        var actions = admin.FindSupportActions(true);
                        if (actions.FirstOrDefault(action => action.Id == detail.Action) == null)
                            detail = null;
                    }
                }
                else if (detail.IsPrivate)
                    detail = null;
            }

            return detail;
        }

        /// <summary>
        /// Get a list of Incident Templates.
        /// </summary>
        /// <param name="context">_[optional]_ object containing information on how to retrieve the object.</param>
        /// <returns>A Collection of incident templates, an empty list of incident templates if no record could be found.</returns>
        public IList<IncidentTemplate> GetIncidentTemplates(bool displayInSelfService = false, DataAccess.RetrieveContext context = null)
        {
            // Templates are limited to the incident module and to rows whose mark-for-deletion
            // column is 0.
            var moduleField = this.GetModuleField<IncidentTemplate>(IncidentTemplate.ModuleField);
            var markForDeletionIgnoredField = this.GetModuleField<IncidentTemplate>(IncidentTemplate.MarkForDeletionField);

            var filterString = string.Format(AndFilterFormat,
                string.Format(@"""{0}"" = {1}", moduleField.name, Incident.ModuleSequence),
                string.Format(@"""{0}"" = {1}", markForDeletionIgnoredField.name, 0));

            if (displayInSelfService)
            {
                var publicDisplayField = this.GetModuleField<IncidentTemplate>(IncidentTemplate.PublicDisplayField);

                // In self-service mode the existing filter becomes the left side of another AND,
                // which adds public display = 1.
                filterString = string.Format(AndFilterFormat,
                    filterString,
                    string.Format(@"""{0}"" = {1}", publicDisplayField.name, 1));
            }

            return DataAccess.RetrieveObjects<IncidentTemplate>(filterString, context);
        }

        /// <summary>
        /// Retrieves an incident template by id.
        /// </summary>
        /// <param name="id">The incident template's id.</param>
        /// <returns>The incident template's details.</returns>
        public IncidentTemplate GetIncidentTemplate(int id)
        {
            // Retrieves the template through the RetrieveObject overload that takes an int,
            // instead of building a filter string.
            return DataAccess.RetrieveObject<IncidentTemplate>(id);
        }

        /// <summary>
        /// Retrieves an incident template by name.
        /// </summary>
        /// <param name="name">The incident template's name.</param>
        public IncidentTemplate GetIncidentTemplateByName(string name)
        {
            var nameField = GetModuleField<IncidentTemplate>(IncidentTemplate.NameField);
            var incTemplate = @"""{0}"" = {1}";

            // The name is passed through StringHelper.GetSafeString and placed after the equals
            // sign; this format adds no quotes around it.
            return DataAccess.RetrieveObject<IncidentTemplate>(string.Format(incTemplate, nameField.name, StringHelper.GetSafeString(name)));
        }

        /// <summary>
        /// Returns an Activity Code list containing Activity Codes where catergory is "Incidents"
        /// </summary>
        /// <returns>An Activity Code list</returns>
        public IList<ActivityCode> GetActivityCode()
        {
            // The field resolved from ModuleColumnNumber is held as markForDeletion24 and compared
            // with 0 in the filter.
            var markForDeletion24 = this.GetModuleField<ActivityCode>(ActivityCode.ModuleColumnNumber);
            var activityCodeType = this.GetModuleField<ActivityCode>(ActivityCode.ActivityCodeTypeColumnNumber);

            // Excludes activity codes whose type is in the fixed list, which is inserted as text
            // into NotInFilterFormat.
            string filter = string.Format(AndFilterFormat,
                string.Format(@"""{0}"" = {1}", markForDeletion24.name, 0),
                string.Format(NotInFilterFormat, activityCodeType.name, "80, 81,84")
                );

            return DataAccess.RetrieveObjects<ActivityCode>(filter);
        }

        /// <summary>
        /// Returns a list of Activity Codes where category is user selected catergory
        /// </summary>
        /// <param name="moduleSeq"> moduleSeq is the passed as user selected category </param>
        /// <param name="orderByClause">[optional] Order by clause.</param>
        /// <returns>An Activity Code list</returns>
        public IList<ActivityCode> GetActivityCodeByModule(int moduleSeq, string orderByClause = "", string searchString = null)
        {
            var filter = string.Empty;

            var markForDeletion24 = this.GetModuleField<ActivityCode>(ActivityCode.ModuleColumnNumber);
            var activityCodeType = this.GetModuleField<ActivityCode>(ActivityCode.ActivityCodeTypeColumnNumber);
            var assignmentPublicDisplay = this.GetModuleField<ActivityCode>(ActivityCode.IncidentDisplayColumnNumber);
            var workOrderOpenDisplay = this.GetModuleField<ActivityCode>(ActivityCode.WorkOrderDisplayColumnNumber);
            var hiddenSelfService = this.GetModuleField<ActivityCode>(ActivityCode.HiddenSelfService);



            // Work orders are recognised by Assignment.ModuleSequence and use the work-order
            // display column. Any other moduleSeq, including one that is not recognised, falls
            // through to the incident display column.
            if (moduleSeq == Assignment.ModuleSequence) //module number for Work orders
            {
                // The four conditions are joined by nesting AndFilterFormat three levels deep:
                // hidden-in-self-service = 0, display = 1, mark-for-deletion = 0, and type not in
                // the list. This exclusion list has one more value than the one in
                // GetActivityCode.
                filter = string.Format(AndFilterFormat,
                    string.Format(@"""{0}"" = {1}", hiddenSelfService.name, 0),
                    string.Format(AndFilterFormat,
                        string.Format(@"""{0}"" = {1}", workOrderOpenDisplay.name, 1),
                        string.Format(AndFilterFormat,
                            string.Format(@"""{0}"" = {1}", markForDeletion24.name, 0),
                            string.Format(NotInFilterFormat, activityCodeType.name, "80,81,83,84"))));
            }

            else
            {
                filter = string.Format(AndFilterFormat,
                    string.Format(@"""{0}"" = {1}", hiddenSelfService.name, 0),
                    string.Format(AndFilterFormat,
                        string.Format(@"""{0}"" = {1}", assignmentPublicDisplay.name, 1),
                        string.Format(AndFilterFormat,
                            string.Format(@"""{0}"" = {1}", markForDeletion24.name, 0),
                            string.Format(NotInFilterFormat, activityCodeType.name, "80,81,83,84"))));
            }

            // searchString and then orderByClause are appended verbatim with no separator. Each
            // must therefore begin with its own leading operator or keyword, and the ordering
            // always ends the filter.
            if (!string.IsNullOrEmpty(searchString))
            {
                filter += searchString;
            }

            if (!string.IsNullOrEmpty(orderByClause))
                filter += orderByClause;


            return DataAccess.RetrieveObjects<ActivityCode>(filter);
        }


        /// <summary>
        /// Returns a User Defined Status list containing UserDefinedStatus where catergory is "Incidents"
        /// </summary>
        /// <returns>An UserDefinedStatus list</returns>
        public IList<UserDefinedStatus> GetUserDefinedStatus()
        {
            var incdentCategory = this.GetModuleField<UserDefinedStatus>(UserDefinedStatus.CategoryColumnNumber).name;

            // Keeps only the statuses whose category column is 0.
            var filter = string.Format(@"""{0}"" = {1}",
                    incdentCategory, 0
                    );

            return DataAccess.RetrieveObjects<UserDefinedStatus>(filter);
        }


        /// <summary>
        /// Gets the Priority corresponding to the specified ID.
        /// </summary>
        /// <param name="id">The id of the Priority.</param>
        /// <returns>An instance of priority object.</returns>
        public Priority GetPriority(int id)
        {
            // Priority and Category lookups follow the same pattern: resolve the id column name,
            // format an id-equals filter, and retrieve a single object.
            var priorityIdField = this.GetModuleField<Priority>(Priority.IdField).name;

            return DataAccess.RetrieveObject<Priority>(string.Format(@"""{0}"" = {1}", priorityIdField, id));
        }


        /// <summary>
        /// Gets the Category corresponding to the specified ID.
        /// </summary>
        /// <param name="id">The id of the Category.</param>
        /// <returns>An instance of category object.</returns>
        public Category GetCategory(int id)
        {
            var categoryIdField = this.GetModuleField<Category>(Category.IdField).name;

            return DataAccess.RetrieveObject<Category>(string.Format(@"""{0}"" = {1}", categoryIdField, id));
        }
        
        #endregion

        

        public int GetLinkedOpenAssignmentsCount(int IncId)
        {
            var incidentLinkIdField = this.GetModuleField<Assignment>(Assignment.LinkIdField).name;
            var stateField = this.GetModuleField<Assignment>(Assignment.StateField).name;

            // Matches assignments linked to IncId whose state column equals the open state's
            // ToString text, after passing it through GetSafeString.
            var filter = string.Format(AndFilterFormat,
                string.Format(@"""{0}"" = {1}", incidentLinkIdField, IncId),
                string.Format(@"""{0}"" = {1}", stateField, StringHelper.GetSafeString(IncidentState.OpenState.ToString())));

            // All matching assignments are loaded and counted in memory; the returned number is
            // the list's Count.
            var assignments = DataAccess.RetrieveObjects<Assignment>(filter);

            return assignments.Count;

        }


        /// <summary>
        /// Gets the Incident Information corresponding to the specified Customer name.
        /// </summary>
        /// <param name="customerName">The Customer name of the Incident.</param>
        /// <returns>An instance of Incident Information object</returns>
        public IList<IncidentInfo> GetIncidentInformationByCustomerName(string customerName)
        {
            // Rows are read by column position, so the provider's query must return its columns in
            // this order: id, created date, status, state, summary, requestor name, closed date.
            var result = new List<IncidentInfo>();

            // The query runs inside InRemoteTransaction on the data access object handed to the
            // lambda, and each row is added to the outer result list.
            InRemoteTransaction(sdeDataAccess =>
            {
                sdeDataAccess.GetDataIterator(
                HelpDeskProvider.GetIncidentInformationByCustomerNameQuery(customerName), reader =>
                {
                    // DateTime.Parse uses the current culture and throws FormatException on text
                    // it cannot read.
                    var incidentInfo = new IncidentInfo()
                    {
                        Id = Convert.ToInt32(reader[0]),
                        CreatedDate = DateTime.Parse(reader[1].ToString()),
                        Status = reader[2].ToString(),
                        State = reader[3].ToString(),
                        Summary = reader[4].ToString(),
                        RequestorName = reader[5].ToString()

                    };

                    // An empty closed-date column, including a database null whose ToString is
                    // empty, becomes a null ClosedOn instead of a parse failure.
                    incidentInfo.ClosedOn = string.IsNullOrEmpty(reader[6].ToString()) ? (DateTime?)null : DateTime.Parse(reader[6].ToString());

                    result.Add(incidentInfo);

                    return false;
                });

            });
            return result;
        }


        /// <summary>
        /// Copy incident and return the copied incident.
        /// </summary>
        /// <param name="id">Copy incident properties by id.</param>
        /// <returns>An instance of Incident object</returns>
        public Incident CopyIncident(int id)
        {
            // Get incident
            var incident = GetIncident(id).Clone();

            // KeyColumnSequenceCopy is paired with the source id, converted to MData by ToMData,
            // and then given to PersistIncident as vParams.
            var incidentCopyData = new List<Tuple<string, object>>();
            incidentCopyData.Add(Tuple.Create(KeyColumnSequenceCopy, (object)id));
            var mData = incidentCopyData.ToMData();

            // GetIncident was called without locking, and unlockIncident is left false, so the
            // returned incident takes its lock fields from the clone.
            return PersistIncident(incident, mData);
        }

        /// <summary>
        /// Copy assignment and return the copied assignment.
        /// </summary>
        /// <param name="id">Copy assignment properties by id.</param>
        /// <returns>An instance of Assignment object</returns>
        public Assignment CopyAssignment(int id)
        {
            // Same clone-and-persist flow as CopyIncident, with the source assignment id placed in
            // the MData.
            var assignment = GetAssignment(id).Clone();


            var assignmentCopyData = new List<Tuple<string, object>>();
            assignmentCopyData.Add(Tuple.Create(KeyColumnSequenceCopy, (object)id));
            var mData = assignmentCopyData.ToMData();

            return PersistAssignment(assignment, mData);
        }

    }




}

/*
 * Business component that retrieves and persists priority hierarchies, service level agreements
 * and their milestones through DataAccess. Its filters quote the column name that the base
 * component's GetModuleField returns for each business type. Copying clones a stored agreement and
 * persists the clone under a new name. Condition options come from the static milestone condition
 * field table, and matching is passed to the SLA criteria engine on the application connection.
 */
using NAMDATALib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using TrackIt.Core.DAL.BOM.Accelerators;
using TrackIt.Core.DAL.BOM;
using TrackIt.Core.DAL.BOM.SLA;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;
using DataAccess = TrackIt.Core.DAL.DataAccess.DataAccess;

namespace TrackIt.Core.BLL.ServiceLevelAgreements
{
    public class ServiceLevelAgreements : Component
    {
        public ServiceLevelAgreements(ApplicationContext applicationContext) : base(applicationContext) { }

        /// <summary>
        /// First looks for a hierarchy whose group field equals groupId. If none comes back, it
        /// retries with the filter that IsNullFilterFormat builds on the same field name. It
        /// returns null when neither query finds one.
        /// </summary>
        public PriorityHierarchy GetPriorityHierarchy(int groupId)
        {
            var groupIdField = this.GetModuleField<PriorityHierarchy>(referenceKey: (int)PriorityHierarchy.Fields.GroupID);
            var filter = $"\"{groupIdField.name}\" = {groupId}";
            var rules = DataAccess.RetrieveObject<PriorityHierarchy>(filter);
            if (rules == null)
            {
                filter = string.Format(IsNullFilterFormat, groupIdField.name);
                rules = DataAccess.RetrieveObject<PriorityHierarchy>(filter);
            }

            return rules;
        }

        /// <summary>
        /// The persist methods in this class pass their arguments straight to
        /// DataAccess.PersistObject and return its result.
        /// </summary>
        public PriorityHierarchy PersistPriorityHierarchy(PriorityHierarchy rules, MData vParams = null, MData vOptions = null)
        {
            return DataAccess.PersistObject(rules, vParams, vOptions);
        }

        public ServiceLevelAgreement GetServiceLevelAgreement(int sequence, DataAccess.RetrieveContext context = null)
        {
            return DataAccess.RetrieveObject<ServiceLevelAgreement>(sequence, context);
        }

        public ServiceLevelAgreement GetServiceLevelAgreement(string name, DataAccess.RetrieveContext context = null)
        {
            // The name goes through StringHelper.GetSafeString before it is placed after the
            // quoted field name in the filter.
            var nameField = this.GetModuleField<ServiceLevelAgreement>(referenceKey: (int)ServiceLevelAgreement.Fields.Name);
            return DataAccess.RetrieveObject<ServiceLevelAgreement>($"\"{nameField.name}\" = {StringHelper.GetSafeString(name)}", context);
        }

        public ServiceLevelAgreement CopyServiceLevelAgreement(int id, string newName)
        {
            // Clones the stored agreement and persists the clone under the new name, passing the
            // source id as the COLSEQVALB4COPY parameter.
            var sla = GetServiceLevelAgreement(id).Clone();
            sla.Name = newName;
            sla.PersisterSettings.ConvertDateTimeToServer = false;   // Prevent the backend from changing the date

            // One option, COLSEQVALB4COPY set to the source id, is converted to MData and passed
            // as vOptions, with vParams left null.
            var vOptions = new List<Tuple<string, object>> {
                Tuple.Create("COLSEQVALB4COPY", (object)id)
            }.ToMData();

            return PersistServiceLevelAgreement(sla, vOptions);
        }

        public ServiceLevelAgreement PersistServiceLevelAgreement(ServiceLevelAgreement serviceLevelAgreement, MData vParams = null, MData vOptions = null)
        {
            return DataAccess.PersistObject(serviceLevelAgreement, vParams, vOptions);
        }

        public IList<ServiceLevelAgreementMilestone> GetServiceLevelAgreementMilestones(int serviceLevelAgreementSequence)
        {
            // GetModuleField is called without a reference key here, and milestones are filtered
            // where that field equals the agreement sequence.
            var serviceLevelAgreementField = this.GetModuleField<ServiceLevelAgreementMilestone>();
            return DataAccess.RetrieveObjects<ServiceLevelAgreementMilestone>($"\"{serviceLevelAgreementField.name}\" = {serviceLevelAgreementSequence}");
        }

        public ServiceLevelAgreementMilestone GetServiceLevelAgreementMilestone(int sequence, DataAccess.RetrieveContext context = null)
        {
            return DataAccess.RetrieveObject<ServiceLevelAgreementMilestone>(sequence, context);
        }

        public ServiceLevelAgreementMilestone PersistServiceLevelAgreementMilestone(ServiceLevelAgreementMilestone serviceLevelAgreementMilestone,
            MData vParams = null, MData vOptions = null)
        {
            return DataAccess.PersistObject(serviceLevelAgreementMilestone, vParams, vOptions);
        }

        public Dictionary<int, string> GetServiceLevelAgreementMilestoneConditionOptions(int module)
        {
            // Takes the module's entry from ServiceLevelAgreementMilestone.ConditionFields. Each
            // listed field becomes a key mapped to the display name GetField returns for it in
            // that module.
            var options = ServiceLevelAgreementMilestone.ConditionFields.FirstOrDefault(pair => pair.Key == module).Value;

            return options.ToDictionary(f => f, f => GetField(module, f).DisplayName);
        }

        /// <summary>
        /// Creates a new criteria engine on the application connection for each call and returns
        /// its match result unchanged.
        /// </summary>
        public IList<int[]> CheckMatchingServiceLevelAgreements(int moduleSequence, int serviceLevelAgreementSequence, Dictionary<int, object> formValues)
        {
            var match = new MGC.SLA.Criteria(ApplicationContext.MerlinConnection);
            return match.Match(moduleSequence, serviceLevelAgreementSequence, formValues);
        }
    }
}

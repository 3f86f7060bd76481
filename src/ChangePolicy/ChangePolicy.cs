/*
 * Saves, loads and deletes change policies together with their stages and each stage's approvers.
 * Saving writes the policy first. It then stamps the policy's Id on every stage and each saved
 * stage's Id on that stage's approvers before writing them, and finally removes the stages and
 * approvers listed in the policy's deleted-object record. Loading rebuilds the same tree by
 * filtering stages on the policy Id and approvers on each stage Id. Deleting runs the other way:
 * approvers before their stage, and stages before their policy.
 */
using BOM = TrackIt.Core.DAL.BOM;
using System.Collections.Generic;
using System.Linq;
using NAMDATALib;
using TrackIt.Core.DAL.BOM.ChangePolicy;
using TrackIt.Core.DAL.DataAccess;
using TrackIt.Core.Utilities.Common;
using NAMMETADATALib;

namespace TrackIt.Core.BLL.ChangePolicy
{
	/// <summary>
	/// Change policy related functions.
	/// </summary>
	public class ChangePolicy : Component
	{
		public ChangePolicy(ApplicationContext applicationContext) : base(applicationContext)
		{ }
		
		#region Change Policy

		public BOM.ChangePolicy.ChangePolicy PersistChangePolicy(BOM.ChangePolicy.ChangePolicy changePolicy, MData vParams = null, MData vOptions = null)
		{
			// Stages and the deleted-object record are read before saving because the changePolicy
			// reference is then replaced by what PersistObject returns.
			var stages = changePolicy.Stages;
        	var deleteObject = changePolicy.DeletedObj;
			changePolicy = DataAccess.PersistObject(changePolicy, vParams, vOptions);
			// Children and deletions are handled only when the saved policy has a non-zero Id.
			// ForEach needs Stages, and each stage's StageApprovers, to be non-null.
			if (changePolicy.Id != 0)
			{
				stages.ForEach(stage =>
				               	{
				               		// Approvers are taken from the stage before it is saved, for
				               		// the same reason as above, and then get the saved stage's Id.
				               		var approvers = stage.StageApprovers;
				               		stage.Seq_Policy = changePolicy.Id;
									stage = PersistChangePolicyStage(stage);
				               		if (stage.Id != 0)
				               		{
				               			approvers.ForEach(approver =>
				               			                  	{
				               			                  		approver.Seq_Stage = stage.Id;
				               			                  		approver = PersistChangePolicyStageApprover(approver);
				               			                  	});
				               		}
				               	});

				// Deletions come after the saves, and removing a stage through DeletePolicyStage
				// also removes its approvers.
				if (deleteObject != null)
				{
					if (deleteObject.StageId.Count > 0)
						DeletePolicyStage(deleteObject.StageId);
					if (deleteObject.ApproverId.Count > 0)
						DeletePolicyStageApprover(deleteObject.ApproverId);
				}
			}
			
			return changePolicy;
		}
		
		public IList<BOM.ChangePolicy.ChangePolicy> GetChangePolicies(DataAccess.RetrieveContext context = null)
		{
			return DataAccess.RetrieveObjects<BOM.ChangePolicy.ChangePolicy>(null, context: context);
		}

		public BOM.ChangePolicy.ChangePolicy GetChangePolicy(string name, DataAccess.RetrieveContext context = null)
		{
			// Matches the policy field at index 6 against the name after it has been passed
			// through StringHelper.GetSafeString.
			var property = GetModuleField<BOM.ChangePolicy.ChangePolicy>(6);
			return DataAccess.RetrieveObject<BOM.ChangePolicy.ChangePolicy>(string.Format("\"{0}\" = {1}", property.name, StringHelper.GetSafeString(name)), context);
		}

		public BOM.ChangePolicy.ChangePolicy GetChangePolicy(int filter)
		{
			// A missing policy reads as one with Id 0, as the check below expects.
			var changePolicy = DataAccess.RetrieveObject<BOM.ChangePolicy.ChangePolicy>(filter) ?? new BOM.ChangePolicy.ChangePolicy();
			if (changePolicy.Id != 0)
			{
				// For policy Id 12, the stage filter becomes the quoted name of stage field 7
				// followed by = 12.
				var stagesProperty = GetModuleField<BOM.ChangePolicy.ChangePolicyStage>(7);
				var stagesFilter = string.Format("\"{0}\" = {1}", stagesProperty.name, changePolicy.Id);
				// The as cast gives null when the result is not a List, and the null check below
				// absorbs that case.
				changePolicy.Stages = DataAccess.RetrieveObjects<BOM.ChangePolicy.ChangePolicyStage>(stagesFilter) as List<BOM.ChangePolicy.ChangePolicyStage>;

				if (changePolicy.Stages != null)
				{
					changePolicy.Stages.ForEach(stage =>
					                            	{
					                            		if (stage.Id != 0)
					                            		{
					                            			// Each stage with a non-zero Id gets its approvers
					                            			// by matching approver field 6 against the stage Id.
					                            			var approverProperty = GetModuleField<BOM.ChangePolicy.ChangePolicyStageApprover>(6);
					                            			var approverFilter = string.Format("\"{0}\" = {1}", approverProperty.name, stage.Id);
					                            			stage.StageApprovers = DataAccess.RetrieveObjects<BOM.ChangePolicy.ChangePolicyStageApprover>(approverFilter) as List<BOM.ChangePolicy.ChangePolicyStageApprover>;
					                            		}
					                            	});
				}
			}

			return changePolicy;
		}

		public void DeletePolicy(IList<int> ids, MData vParams = null, MData vOptions = null)
		{
			// A policy's stages, and with them their approvers, go with it.
			var stagesProperty = GetModuleField<BOM.ChangePolicy.ChangePolicyStage>(7);
			// Stage ids are collected per policy id and handed to DeletePolicyStage before the
			// policies themselves are deleted. vParams and vOptions reach only the final policy
			// delete.
			foreach (var id in ids)
				DeletePolicyStage(DataAccess.RetrieveObjects<BOM.ChangePolicy.ChangePolicyStage>(string.Format("\"{0}\" = {1}", stagesProperty.name, id)).Select(stage => stage.Id).ToList());
			DataAccess.DeleteObjects<BOM.ChangePolicy.ChangePolicy>(ids, vParams, vOptions);
		}
		
		#endregion
		
		#region Change Policy Stage
		
		private BOM.ChangePolicy.ChangePolicyStage PersistChangePolicyStage(BOM.ChangePolicy.ChangePolicyStage changePolicyStage, MData vParams = null, MData vOptions = null)
		{
			return DataAccess.PersistObject(changePolicyStage, vParams, vOptions);
		}
		
		#endregion
		
		#region Change Policy Stage Approver
		
		private BOM.ChangePolicy.ChangePolicyStageApprover PersistChangePolicyStageApprover(BOM.ChangePolicy.ChangePolicyStageApprover changePolicyStageApprover, MData vParams = null, MData vOptions = null)
		{
			return DataAccess.PersistObject(changePolicyStageApprover, vParams, vOptions);
		}
		
		private void DeletePolicyStage(IList<int> ids, MData vParams = null, MData vOptions = null)
		{
			// Approvers are removed stage by stage through a filter on approver field 6, and only
			// then are the stages deleted by id, so approvers go before the stage they belong to.
			var approverProperty = GetModuleField<BOM.ChangePolicy.ChangePolicyStageApprover>(6);
			foreach (var id in ids)
				DataAccess.DeleteObjects<BOM.ChangePolicy.ChangePolicyStageApprover>(string.Format("\"{0}\" = {1}", approverProperty.name, id));
			DataAccess.DeleteObjects<BOM.ChangePolicy.ChangePolicyStage>(ids, vParams, vOptions);
		}
		
		private void DeletePolicyStageApprover(IList<int> ids, MData vParams = null, MData vOptions = null)
		{
			DataAccess.DeleteObjects<BOM.ChangePolicy.ChangePolicyStageApprover>(ids, vParams, vOptions);
		}

		private void LoadStageApprovers(BOM.ChangePolicy.ChangePolicyStage stage)
		{
			// Uses the same approver lookup as GetChangePolicy, and a stage with Id 0 keeps its
			// current StageApprovers.
			if (stage.Id != 0)
			{
				var approverProperty = GetModuleField<BOM.ChangePolicy.ChangePolicyStageApprover>(6);
				var approverFilter = string.Format("\"{0}\" = {1}", approverProperty.name, stage.Id);
				stage.StageApprovers = DataAccess.RetrieveObjects<BOM.ChangePolicy.ChangePolicyStageApprover>(approverFilter) as List<BOM.ChangePolicy.ChangePolicyStageApprover>;
			}
		}
		#endregion
	}
}

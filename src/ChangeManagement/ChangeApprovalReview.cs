/*
 * Saves change approval reviews through the shared data access layer, passing the optional
 * parameter and option sets straight through and returning the object PersistObject gives back.
 */
using BOM = TrackIt.Core.DAL.BOM;
using NAMDATALib;
using TrackIt.Core.DAL.BOM.ChangeManagement;
using TrackIt.Core.DAL.DataAccess;

namespace TrackIt.Core.BLL.ChangeManagement
{
	/// <summary>
	/// Change approval review related functions.
	/// </summary>
	public class ChangeApprovalReview : Component
	{
		public ChangeApprovalReview(ApplicationContext applicationContext)
			: base(applicationContext)
		{
		}

		public BOM.ChangeManagement.ChangeApprovalReview PersistApprovalReview(BOM.ChangeManagement.ChangeApprovalReview changeApprovalReview, MData vParams = null, MData vOptions = null)
		{
			return DataAccess.PersistObject(changeApprovalReview, vParams, vOptions);
		}
	}
}

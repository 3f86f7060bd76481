/*
 * Defines fixed error codes for change management failures, each pairing a code string with a
 * default message set by the DefaultErrorMessage attribute.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.ChangeManagement
{
    [System.Serializable]
    public sealed class ChangeManagementErrorCode : ErrorCode
    {
        /// <summary>
        /// Private, so the two static fields are the only instances.
        /// </summary>
        private ChangeManagementErrorCode(string code)
            : base(code)
        {
        }

        [DefaultErrorMessage("An Error occure while fetching Approval")]
        public static readonly ChangeManagementErrorCode FetchApprovalError = new ChangeManagementErrorCode("Business.ChangeManagement.001");

        [DefaultErrorMessage("An Error occure while fetching Approvals list")]
        public static readonly ChangeManagementErrorCode FetchApprovalsError = new ChangeManagementErrorCode("Business.ChangeManagement.002");
    }
}

/*
 * Defines the fixed set of service management error codes. Each is a static instance with a
 * "Business.ServiceManagement" code and a default message whose {0} takes the first parameter
 * given to ServiceManagementException.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.ServiceManagement
{
    /// <summary>
    /// Provides functionality to uniquely identify the details pertaining to each and every service management error that can be possibly encountered.
    /// </summary>
    [System.Serializable]
    public sealed class ServiceManagementErrorCode : ErrorCode
    {
        /// <summary>
        /// The constructor is private, so the five static fields below are the only instances.
        /// </summary>
        private ServiceManagementErrorCode(string code) : base(code)
        {
        }

        /// <summary>
        /// Codes run from 001 to 005 in field order, and each field pairs its own code with a
        /// DefaultErrorMessage.
        /// </summary>
        [DefaultErrorMessage("The '{0}' service job could not be triggered.")]
        public static readonly ServiceManagementErrorCode FailedToTriggerServiceJob =
            new ServiceManagementErrorCode("Business.ServiceManagement.001");

        [DefaultErrorMessage("The '{0}' service job could not be removed.")]
        public static readonly ServiceManagementErrorCode FailedToRemoveServiceJob =
            new ServiceManagementErrorCode("Business.ServiceManagement.002");

        [DefaultErrorMessage("The '{0}' service job could not be added.")]
        public static readonly ServiceManagementErrorCode FailedToAddServiceJob =
            new ServiceManagementErrorCode("Business.ServiceManagement.003");

        [DefaultErrorMessage("The '{0}' service job could not be updated.")]
        public static readonly ServiceManagementErrorCode FailedToUpdateServiceJob =
            new ServiceManagementErrorCode("Business.ServiceManagement.004");

        [DefaultErrorMessage("The '{0}' service job status could not be obtained.")]
        public static readonly ServiceManagementErrorCode FailedToGetServiceJobStatus =
            new ServiceManagementErrorCode("Business.ServiceManagement.005");
    }
}

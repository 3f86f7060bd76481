/*
 * Holds key names for business rule settings as fixed lookup strings.
 */
namespace TrackIt.Core.BLL.Configuration
{
    /// <summary>
    /// Business Rule Constants
    /// </summary>
    public static class BusinessRuleSettingsConstants
    {
        public const string MailParameters = "namMBLMailParams";
        public const string JobTimeOut = "namMBLJobStaleTimeout";
        public const string ParamJob = "ParamJob";
        public const string RetryLimit = "namMBLJobRetryMax";
        public const string ResponseUrl = "namMBLResponseURL";
        public const string SelfServiceResponseUrl = "namMBLSSDResponseURL";
        /// <summary>
        /// Filled in with string.Format, so a value of 5 yields namMBLQParams|5|job.
        /// </summary>
        public const string ParamJobFormatter = "namMBLQParams|{0}|job";
        public static string ServiceState = "ServiceState";
    }
}

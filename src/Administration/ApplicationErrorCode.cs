/*
 * Defines administration error codes as static read-only instances; the private constructor means
 * codes exist only as fields declared in this class.
 */
using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.Administration
{
    /// <summary>
    /// Defines error codes related to Business layer.
    /// </summary>
    [Serializable]
    class ApplicationErrorCode : ErrorCode
    {
        private ApplicationErrorCode(string code) : base(code) {;}
        
        /// <summary>
        /// The attribute attaches default message text to this code.
        /// </summary>
        [DefaultErrorMessage("An attempt was made to lock an User in order to get it but a lock could not be obtained")]
        public static readonly ApplicationErrorCode UserCouldNotBeLockedError = new ApplicationErrorCode("Business.Application.001");
        
    }
}

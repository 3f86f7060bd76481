/*
 * Defines help desk error codes as static instances of an ErrorCode subclass. The private
 * constructor means the declared fields are the only instances, and each one gets a default
 * message through DefaultErrorMessage.
 */
using System;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.HelpDesk
{
    /// <summary>
    /// Defines a type safe enumeration to be used by BaseExceptions.
    /// <para />
    /// <para />
    /// Error codes prefix should always follow the following format:
    /// Business.[Module].[Sequence].
    /// 
    /// i.e. Business.HelpDesk.001
    /// </summary>
    [Serializable]
    public sealed class HelpDeskErrorCode : ErrorCode
    {
        private HelpDeskErrorCode(string code) : base(code) {  }        

        /// <summary>
        /// HelpDesk raises this code when a locked retrieval of an incident or an assignment fails
        /// to obtain its lock.
        /// </summary>
        [DefaultErrorMessage("An attempt was made to lock an Incident in order to get it but a lock could not be obtained")]
        public static readonly HelpDeskErrorCode IncidentCouldNotBeLockedError = new HelpDeskErrorCode("Business.HelpDesk.001");
        

    }
}

/*
 * Exception hierarchy for the help desk layer. HelpDeskException derives from BaseException, and
 * IncidentException and IncidentLockingException derive from it. Every constructor only forwards
 * to its base, so handling of the error code, parameters and wrapped exception lives in
 * BaseException. The protected SerializationInfo constructors support runtime deserialization.
 */
using System;
using System.Runtime.Serialization;

using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.HelpDesk
{
    public class HelpDeskException : BaseException
    {
        public HelpDeskException() { }
        /// <summary>
        /// The code and its parameters are passed to BaseException together.
        /// </summary>
        public HelpDeskException(ErrorCode code, params object[] parameters) : base(code, parameters) { }
        public HelpDeskException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(wrappedException, code, parameters) { }
        public HelpDeskException(Exception wrappedException) : base(wrappedException) { }
        protected HelpDeskException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class IncidentException : HelpDeskException
    {
        public IncidentException() { }
        public IncidentException(ErrorCode code, params object[] parameters) : base(code, parameters) { }
        public IncidentException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(wrappedException, code, parameters) { }
        public IncidentException(Exception wrappedException) : base(wrappedException) { }
        protected IncidentException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class IncidentLockingException : HelpDeskException
    {
        /// <summary>
        /// HelpDesk sets this in an object initializer to the LockedBy value of the object that
        /// could not be locked, so callers can show who holds the lock.
        /// </summary>
        public string LockedBy { get; set; }

        public IncidentLockingException() { }
        public IncidentLockingException(ErrorCode code, params object[] parameters) : base(code, parameters) { }
        public IncidentLockingException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(wrappedException, code, parameters) { }
        public IncidentLockingException(Exception wrappedException) : base(wrappedException) { }
        protected IncidentLockingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

/*
 * Business-layer exception for administration operations. Its constructors pass error codes,
 * message parameters and wrapped exceptions straight to BaseException, and it carries an optional
 * LockedBy value.
 */
using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.Administration
{
    class AdministrationException : BaseException
    {
        /// <summary>
        /// No constructor assigns this, so it stays null unless the thrower sets it after
        /// construction.
        /// </summary>
        public string LockedBy { get; set; }

        #region Constructors

        public AdministrationException() { ; }

        public AdministrationException(ErrorCode code, params object[] parameters) : base(code, parameters) { ; }

        public AdministrationException(Exception wrappedException, ErrorCode code, params object[] parameters) : base(wrappedException, code, parameters) { ; }

        public AdministrationException(Exception wrappedException) : base(wrappedException) { ; }

        protected AdministrationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { ; }

        #endregion
    }
}

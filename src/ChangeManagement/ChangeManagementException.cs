/*
 * An exception for change management failures that is visible only inside its assembly; each
 * constructor passes its arguments unchanged to BaseException.
 */
namespace TrackIt.Core.BLL.ChangeManagement
{
    using System;
    using TrackIt.Framework.ErrorHandling;

    internal class ChangeManagementException : BaseException
    {
        public ChangeManagementException()
            : base()
        {
        }

        public ChangeManagementException(ErrorCode code, params object[] parameters)
            : base(code, parameters)
        {
        }

        /// <summary>
        /// Takes the wrapped exception first, then the code.
        /// </summary>
        public ChangeManagementException(Exception wrappedException, ErrorCode code, params object[] parameters)
            : base(wrappedException, code, parameters)
        {
        }

        public ChangeManagementException(Exception wrappedException)
            : base(wrappedException)
        {
        }

        /// <summary>
        /// Protected serialization constructor, needed so the exception can be rebuilt when it is
        /// deserialized.
        /// </summary>
        protected ChangeManagementException(
           System.Runtime.Serialization.SerializationInfo info,
           System.Runtime.Serialization.StreamingContext context) : base(info,context)
        {
        }
    }
}

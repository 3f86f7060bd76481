#region Usings

using System;
using System.Runtime.Serialization;
using TrackIt.Framework.ErrorHandling;

#endregion

namespace TrackIt.Core.BLL.Reporting
{
    /// <summary>
    ///     This type of exception is thrown when an error occured in the Business Layer of the Reporting.
    /// </summary>
    public class ReportingException : BaseException
    {
        /// <summary>
        ///     Default Constructor
        /// </summary>
        public ReportingException()
        {
        }

        /// <summary>
        ///     Parameterized Constructor
        /// </summary>
        /// <param name="code">ErrorCode object that identify the error.</param>
        /// <param name="parameters">Parameters used in the error code.</param>
        public ReportingException(ErrorCode code, params object[] parameters)
            : base(code, parameters)
        {
        }

        /// <summary>
        ///     Parameterized Constructor
        /// </summary>
        /// <param name="wrappedException">Original exception.</param>
        /// <param name="code">ErrorCode object that identify the error.</param>
        /// <param name="parameters">Parameters used in the error code.</param>
        public ReportingException(Exception wrappedException, ErrorCode code, params object[] parameters)
            : base(wrappedException, code, parameters)
        {
        }

        /// <summary>
        ///     Parameterized Constructor
        /// </summary>
        /// <param name="wrappedException">Original exception.</param>
        public ReportingException(Exception wrappedException)
            : base(wrappedException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportingException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        protected ReportingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

using System.Runtime.Serialization;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.BLL.ServiceManagement
{
    /// <summary>
    ///     An exception that is thrown when an error occurs while executing logic within the Service Management domain.
    /// </summary>
    public class ServiceManagementException : BaseException
    {
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServiceManagementException" /> class.
        /// </summary>
        public ServiceManagementException() { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServiceManagementException" /> class with the specified
        ///     error code.
        /// </summary>
        /// <param name="code">An ErrorCode providing specific information about the exceptional event.</param>
        /// <param name="parameters">Parameters providing information concerning the exceptional event.</param>
        public ServiceManagementException(ErrorCode code, params object[] parameters) :
            base(code, parameters)
        { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServiceManagementException" /> class with the specified
        ///     error code and message.
        /// </summary>
        /// <param name="wrappedException">An exception that was wrapped in this instance.</param>
        /// <param name="code">An ErrorCode providing specific information about the exceptional event.</param>
        /// <param name="parameters">Parameters providing information concerning the exceptional event.</param>
        public ServiceManagementException(System.Exception wrappedException, ErrorCode code, params object[] parameters) :
            base(wrappedException, code, parameters)
        { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServiceManagementException" /> class with the specified
        ///     exception.
        /// </summary>
        /// <param name="wrappedException">An Exception included in the initial class.</param>
        public ServiceManagementException(System.Exception wrappedException) : base(wrappedException) { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ServiceManagementException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected ServiceManagementException(SerializationInfo info, StreamingContext context) :
            base(info, context)
        { }

        #endregion
    }
}

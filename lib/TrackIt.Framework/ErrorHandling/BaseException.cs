using System;
using System.Runtime.Serialization;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// An error of the business layer: an error code whose default message is formatted with the
    /// parameters, optionally wrapping the exception that caused it.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        public BaseException()
        {
        }

        public BaseException(ErrorCode code, params object[] parameters) : this(null, code, parameters)
        {
        }

        public BaseException(Exception wrappedException, ErrorCode code, params object[] parameters)
            : base(Format(code, parameters), wrappedException)
        {
            this.ErrorCode = code;
            this.Parameters = parameters;
        }

        public BaseException(Exception wrappedException) : base(wrappedException?.Message, wrappedException)
        {
        }

        protected BaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ErrorCode ErrorCode { get; }

        public object[] Parameters { get; }

        private static string Format(ErrorCode code, object[] parameters)
        {
            var message = code?.DefaultErrorMessage;
            return message == null || parameters == null || parameters.Length == 0 ? message : string.Format(message, parameters);
        }
    }
}

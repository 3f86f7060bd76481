using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// An error of the product, told by its error code; the message is the code's default message
    /// formatted with the parameters.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        public BaseException()
        {
        }

        public BaseException(ErrorCode code, params object[] parameters)
            : this(null, code, parameters)
        {
        }

        public BaseException(Exception wrappedException, ErrorCode code, params object[] parameters)
            : base(string.Format(CultureInfo.InvariantCulture, code.DefaultErrorMessage, parameters ?? new object[0]), wrappedException)
        {
            this.ErrorCode = code;
            this.Parameters = parameters;
        }

        public BaseException(Exception wrappedException)
            : base(wrappedException.Message, wrappedException)
        {
        }

        protected BaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ErrorCode ErrorCode { get; }

        public object[] Parameters { get; }
    }
}

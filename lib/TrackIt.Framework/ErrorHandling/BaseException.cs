using System;
using System.Runtime.Serialization;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// An error of the business layer, with the code that identifies it; its message is the
    /// code's message.
    /// </summary>
    [Serializable]
    public class BaseException : Exception
    {
        public BaseException()
        {
        }

        public BaseException(ErrorCode code, params object[] parameters)
            : base(ErrorManager.GetMessage(code, parameters).ToString())
        {
            this.Code = code;
        }

        public BaseException(Exception wrappedException, ErrorCode code, params object[] parameters)
            : base(ErrorManager.GetMessage(code, parameters).ToString(), wrappedException)
        {
            this.Code = code;
        }

        public BaseException(Exception wrappedException)
            : base(wrappedException.Message, wrappedException)
        {
        }

        protected BaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ErrorCode Code { get; }
    }
}

using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// A business error code such as "Business.Inventory.004". Each area declares its codes as
    /// static readonly fields of a sealed subclass, each marked with its default message.
    /// </summary>
    [Serializable]
    public abstract class ErrorCode
    {
        protected ErrorCode(string code)
        {
            this.Code = code;
        }

        public string Code { get; }

        /// <summary>
        /// The message of the field that declares this code, or the code itself when it has none.
        /// </summary>
        public string DefaultMessage
        {
            get
            {
                var declaration = this.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(f => ReferenceEquals(f.GetValue(null), this));
                return declaration?.GetCustomAttribute<DefaultErrorMessageAttribute>()?.Message ?? this.Code;
            }
        }

        public override string ToString()
        {
            return this.Code;
        }
    }

    /// <summary>
    /// The message of an error code; {0}, {1}... take the exception's parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DefaultErrorMessageAttribute : Attribute
    {
        public DefaultErrorMessageAttribute(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// An exception carrying an error code; its message is the code's default message filled with
    /// the parameters.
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
            : base(Format(code, parameters), wrappedException)
        {
            this.ErrorCode = code;
            this.Parameters = parameters;
        }

        public BaseException(Exception wrappedException)
            : base(wrappedException?.Message, wrappedException)
        {
        }

        protected BaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public ErrorCode ErrorCode { get; }

        public object[] Parameters { get; }

        private static string Format(ErrorCode code, object[] parameters)
        {
            var message = code?.DefaultMessage;
            return message == null || parameters == null || parameters.Length == 0 ? message : string.Format(message, parameters);
        }
    }
}

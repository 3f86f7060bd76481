using System;
using System.Linq;
using System.Reflection;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// A type safe error code: each code is a static readonly field of a sealed subclass, and its
    /// default message is the <see cref="DefaultErrorMessageAttribute"/> on that field.
    /// </summary>
    [Serializable]
    public class ErrorCode
    {
        protected ErrorCode(string code)
        {
            this.Code = code;
        }

        public string Code { get; }

        /// <summary>
        /// The message of the field that holds this code; the code itself when it has none.
        /// </summary>
        public string DefaultErrorMessage
        {
            get
            {
                var holder = this.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                    .FirstOrDefault(f => f.GetValue(null) == this);
                return holder?.GetCustomAttribute<DefaultErrorMessageAttribute>()?.Message ?? this.Code;
            }
        }

        public override string ToString() => this.Code;
    }

    /// <summary>
    /// The default message of an error code; {0}, {1}... take the exception's parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DefaultErrorMessageAttribute : Attribute
    {
        public DefaultErrorMessageAttribute(string message)
        {
            this.Message = message;
        }

        public string Message { get; }
    }
}

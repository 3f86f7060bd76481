using System;
using System.Linq;
using System.Reflection;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// One kind of error: a code string, with the default message of the static field that holds
    /// it in its class (a type-safe enumeration).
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
        /// The message of the field's DefaultErrorMessage attribute, with {n} for the exception's
        /// parameters; the code when there is none.
        /// </summary>
        public string DefaultErrorMessage => this.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where(f => Equals(f.GetValue(null), this))
            .Select(f => f.GetCustomAttribute<DefaultErrorMessageAttribute>()?.Message)
            .FirstOrDefault() ?? this.Code;

        public override bool Equals(object obj) => obj is ErrorCode other && other.GetType() == this.GetType() && other.Code == this.Code;

        public override int GetHashCode() => this.Code?.GetHashCode() ?? 0;

        public override string ToString() => this.Code;
    }

    /// <summary>
    /// The message an error code gives when no other is known.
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

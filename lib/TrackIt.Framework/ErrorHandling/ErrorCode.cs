using System;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// An error of an area, by its code; areas declare their codes as static fields of a derived
    /// class, each with its <see cref="DefaultErrorMessageAttribute"/>.
    /// </summary>
    [Serializable]
    public class ErrorCode
    {
        protected ErrorCode(string code)
        {
            this.Code = code;
        }

        public string Code { get; }

        public override string ToString() => this.Code;
    }

    /// <summary>
    /// The message of an error code field, with {n} markers for its parameters.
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

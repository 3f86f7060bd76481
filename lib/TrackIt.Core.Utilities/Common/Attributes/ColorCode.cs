using System;

namespace TrackIt.Core.Utilities.Common.Attributes
{
    /// <summary>
    /// The colour an enum value is shown with, such as "green".
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColorCode : Attribute
    {
        public ColorCode(string value)
        {
            this.Value = value;
        }

        public string Value { get; }
    }
}

using System;
using System.ComponentModel;
using System.Web;

namespace TrackIt.Core.Utilities.Web
{
    public static class WebUtility
    {
        /// <summary>
        /// The value of the current HTTP request's parameter as a T; the default when there is no
        /// request or no such parameter.
        /// </summary>
        public static T GetParam<T>(string name, T defaultValue)
        {
            var value = HttpContext.Current?.Request[name];
            return value == null ? defaultValue : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
        }
    }
}

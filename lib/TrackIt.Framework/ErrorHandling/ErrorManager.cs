using System.Linq;
using System.Reflection;

namespace TrackIt.Framework.ErrorHandling
{
    public static class ErrorManager
    {
        /// <summary>
        /// The code's default message with the parameters put in; the code itself when it has no
        /// message.
        /// </summary>
        public static object GetMessage(ErrorCode code, params object[] parameters)
        {
            var attribute = code.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .Where(field => ReferenceEquals(field.GetValue(null), code))
                .Select(field => field.GetCustomAttribute<DefaultErrorMessageAttribute>())
                .FirstOrDefault(found => found != null);
            return attribute == null ? code.Code : string.Format(attribute.Message, parameters ?? new object[0]);
        }
    }
}

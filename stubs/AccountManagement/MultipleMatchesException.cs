// Stand-in for System.DirectoryServices.AccountManagement.MultipleMatchesException, absent from
// Mono: thrown when an identity given to FindByIdentity names more than one principal.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// Thrown when a search that must find at most one principal finds several.
    /// </summary>
    public class MultipleMatchesException : Exception
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        /// <param name="message">What matched more than once.</param>
        public MultipleMatchesException(string message) : base(message)
        {
        }
    }
}

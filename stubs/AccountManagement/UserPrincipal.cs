// Stand-in for System.DirectoryServices.AccountManagement.UserPrincipal, absent from Mono: a user
// account of the directory (an entry of object class user).
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A user account, as a group's member list returns it.
    /// </summary>
    public class UserPrincipal : Principal
    {
        /// <summary>
        /// Creates the principal for the user entry with the given DN.
        /// </summary>
        /// <param name="context">The context the user was read from.</param>
        /// <param name="distinguishedName">The entry's DN.</param>
        internal UserPrincipal(PrincipalContext context, string distinguishedName) : base(context, distinguishedName)
        {
        }
    }
}

// Stand-in for System.DirectoryServices.AccountManagement.ContextType, absent from Mono: the kind
// of store a PrincipalContext works on. Only a domain (an LDAP directory) is served.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The kind of store a <see cref="PrincipalContext"/> reads principals from.
    /// </summary>
    public enum ContextType
    {
        /// <summary>
        /// A domain's directory, reached over LDAP.
        /// </summary>
        Domain = 1
    }
}

// Stand-in for System.DirectoryServices.AccountManagement.ContextOptions, absent from Mono: how a
// PrincipalContext binds to the server. The stand-in always binds with LDAP's simple bind (the
// directory server here offers no Negotiate), whatever the options say.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The ways of binding to the server that a caller can ask for.
    /// </summary>
    [Flags]
    public enum ContextOptions
    {
        /// <summary>
        /// Kerberos or NTLM; bound with a simple bind here.
        /// </summary>
        Negotiate = 1,

        /// <summary>
        /// LDAP simple bind with the account's DN and password.
        /// </summary>
        SimpleBind = 2
    }
}

// Stand-in for System.DirectoryServices.AccountManagement.Principal, absent from Mono: a user or
// group found in the directory, known by its distinguished name.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A security principal (user or group) read from a <see cref="PrincipalContext"/>.
    /// </summary>
    public abstract class Principal : IDisposable
    {
        /// <summary>
        /// Creates a principal for the entry with the given DN.
        /// </summary>
        /// <param name="context">The context the principal was read from.</param>
        /// <param name="distinguishedName">The entry's DN as the server returns it.</param>
        internal Principal(PrincipalContext context, string distinguishedName)
        {
            this.Context = context;
            this.DistinguishedName = distinguishedName;
        }

        /// <summary>
        /// The context the principal was read from; its searches run there.
        /// </summary>
        internal PrincipalContext Context { get; }

        /// <summary>
        /// Gets the distinguished name of the principal's directory entry.
        /// </summary>
        public string DistinguishedName { get; }

        /// <summary>
        /// Nothing is held open between calls, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

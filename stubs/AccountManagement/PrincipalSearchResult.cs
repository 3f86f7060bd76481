// Stand-in for System.DirectoryServices.AccountManagement.PrincipalSearchResult<T>, absent from
// Mono: the principals a search or a member listing found, read in full before it is returned.
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The principals found, in the order the server gave them.
    /// </summary>
    /// <typeparam name="T">The kind of principal.</typeparam>
    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> items;

        /// <summary>
        /// Wraps the principals found.
        /// </summary>
        /// <param name="items">The principals.</param>
        internal PrincipalSearchResult(List<T> items)
        {
            this.items = items;
        }

        /// <summary>
        /// Enumerates the principals found.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>
        /// Enumerates the principals found.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>
        /// The results hold no connection, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

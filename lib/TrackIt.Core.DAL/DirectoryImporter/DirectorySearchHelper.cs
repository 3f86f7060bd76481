using System.DirectoryServices.ActiveDirectory;

namespace TrackIt.Core.DAL.DirectoryImporter
{
    /// <summary>
    /// Finds the directory server the importer reads a domain's schema from.
    /// </summary>
    public static class DirectorySearchHelper
    {
        /// <summary>
        /// The directory server for the server name or address of the settings: the importer is
        /// set up with a domain controller itself, so it is that name.
        /// </summary>
        public static string GetADServerName(string serverNameOrIp, string userName, string password)
        {
            return serverNameOrIp;
        }

        /// <summary>
        /// A context on the named server, with the account given, or as the running process when
        /// there is no user name.
        /// </summary>
        public static DirectoryContext GetDirectoryContext(DirectoryContextType contextType, string name, string userName, string password)
        {
            return string.IsNullOrEmpty(userName) ? new DirectoryContext(contextType, name) : new DirectoryContext(contextType, name, userName, password);
        }
    }
}

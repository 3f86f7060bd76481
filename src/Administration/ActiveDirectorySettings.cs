namespace TrackIt.Core.BLL.Administration
{
    #region Using Directives


    #endregion

    /// <summary>
    /// This class is used to get the active directory and ldap settings in the system.
    /// </summary>
    public class ActiveDirectorySettings
    {
        #region Fields and Constants

        /// <summary>
        /// To get the password replacement 
        /// </summary>
        public const string PasswordReplacementString = "*************";

        #endregion

        /// <summary>
        /// To get or sets the username of the person trying to import.
        /// </summary>
        /// <value>The username .</value>
        /// <seealso cref="password"/>
        public string username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        /// <seealso cref="username"/>
        public string password { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public string location { get; set; }

        /// <summary>
        /// To get or sets the server name or IP.
        /// </summary>
        /// <value>The name of the server or IP.</value>
        /// <seealso cref="useAnonymousAuthentication"/>
        public string serverNameOrIp { get; set; }

        /// <summary>
        /// To get or sets the last run date to get details.
        /// </summary>
        /// <value>The last run.</value>
        /// <seealso cref="lastResult"/>
        /// <seealso cref="isImporterRunning"/>
        public string lastRun { get; set; }

        /// <summary>
        /// To get or sets the last result data.
        /// </summary>
        /// <value><c>true</c> if [last result]; otherwise, <c>false</c>.</value> 
        /// <seealso cref="lastRun"/>
        public bool lastResult { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use anonymous authentication].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use anonymous authentication]; otherwise, <c>false</c>.
        /// </value>
        /// <seealso cref="username"/>
        public bool useAnonymousAuthentication { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is importer running.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is importer running; otherwise, <c>false</c>.
        /// </value>
        public bool isImporterRunning { get; set; }

        /// <summary>
        /// To get the password whether it is changed or not.
        /// </summary>
        /// <value><c>true</c> if this instance is password changed; otherwise, <c>false</c>.</value>
        internal bool IsPasswordChanged
        {
            // The password is exchanged as PasswordReplacementString, so a value that still equals
            // that mask counts as unchanged.
            get
            {
                // Example: "*************" gives false. Null or any other text gives true.
                return this.password != PasswordReplacementString;
            }
        }
    }
}

namespace TrackIt.Core.DAL.BOM.Inventory
{
    /// <summary>
    /// Where and as whom the client-management server's API is reached.
    /// </summary>
    public class WebAPIConfiguration
    {
        /// <summary>
        /// The text a form shows for a stored password it does not reveal.
        /// </summary>
        public const string PasswordMask = "*************";

        public string URL { get; set; }
        public string Port { get; set; }
        public bool SSLRequired { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Whether the password is a new one rather than the mask of the stored one.
        /// </summary>
        public bool IsPasswordChanged => this.Password != PasswordMask;

        /// <summary>
        /// Whether server, port, user and password are all given.
        /// </summary>
        public bool IsConfigurationPresent()
        {
            return !string.IsNullOrEmpty(this.URL) && !string.IsNullOrEmpty(this.Port)
                && !string.IsNullOrEmpty(this.UserName) && !string.IsNullOrEmpty(this.Password);
        }
    }
}

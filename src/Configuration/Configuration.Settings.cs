namespace TrackIt.Core.BLL.Configuration
{
    public partial class Configuration
    {
        /// <summary>
        /// The field of a system setting record that holds its name.
        /// </summary>
        private const int sysStngNamSysPropSysSetPropID = DAL.BOM.Configuration.SystemSettingNamSysProperty.NameField;

        /// <summary>
        /// How the connection to the SMTP server is secured (SMTPCONFIG's third value).
        /// </summary>
        public enum ConnectionSecurityType
        {
            None = 0,
            SSL = 1,
            TLS = 2
        }

        /// <summary>
        /// The SMTP settings the mail service sends with: the from and reply-to addresses, the
        /// server and its account.
        /// </summary>
        public class SmtpSettings
        {
            public SmtpSettings()
            {
            }

            public SmtpSettings(string fromAddress, string replyTo, bool appendReplyTo)
            {
                this.FromAddress = fromAddress;
                this.ReplyTo = replyTo;
                this.AppendReplyTo = appendReplyTo;
            }

            public string FromAddress { get; set; }
            public string ReplyTo { get; set; }
            public bool AppendReplyTo { get; set; }
            public string MailServer { get; set; }
            public int Port { get; set; }
            public ConnectionSecurityType SecurityType { get; set; }
            public bool Authenticate { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
        }

        /// <summary>
        /// The e-mail settings of the mail service.
        /// </summary>
        public class EmailSettings
        {
            public EmailSettings(SmtpSettings smtpSettings)
            {
                this.SmtpSettings = smtpSettings;
            }

            public SmtpSettings SmtpSettings { get; }
        }
    }
}

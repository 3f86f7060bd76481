using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using NAMMETADATALib;
using NAMWORKLib;

namespace MGC.Mail
{
    /// <summary>
    /// Sends mail through the SMTP server the product's settings name: the SMTPCONFIG system
    /// property, "server,port,security,authenticate,user,password", where security is 0 for none
    /// (else the connection is encrypted), authenticate "1" turns authentication on, and user and
    /// password are stored through <see cref="NamWorker.SetWorker2"/>. A blank port is 25.
    /// </summary>
    public class SMTP
    {
        private readonly IMMetadata metadata;
        private List<string> testConfig;

        public SMTP(IMMetadata metadata)
        {
            this.metadata = metadata;
        }

        /// <summary>
        /// Sends with the settings given instead of the stored ones: the same six slots, with user
        /// and password as plain text (as a test form gives them).
        /// </summary>
        public void PrepareTestMailConfig(List<string> testMailConfig)
        {
            this.testConfig = testMailConfig;
        }

        public void Send(MailMessage message)
        {
            var config = this.testConfig;
            if (config == null)
            {
                config = new List<string>(this.metadata.SysProp["SMTPCONFIG"].Split(','));
                config.AddRange(new string[Math.Max(0, 6 - config.Count)]);
                var worker = new NamWorker();
                config[4] = worker.GetWorker2(config[4]?.Trim());
                config[5] = worker.GetWorker2(config[5]?.Trim());
            }

            int port;
            using (var client = new SmtpClient(config[0]?.Trim(), int.TryParse(config[1], out port) ? port : 25))
            {
                client.EnableSsl = !string.IsNullOrWhiteSpace(config[2]) && config[2].Trim() != "0";
                if (config[3]?.Trim() == "1")
                    client.Credentials = new NetworkCredential(config[4], config[5]);
                client.Send(message);
            }
        }
    }
}

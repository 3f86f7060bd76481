/*
 * Sends email through an SMTP object built from the context's metadata, and a new one is created
 * for each send. The string overloads build a MailMessage with at most one CC entry. The
 * test-config overload calls PrepareTestMailConfig on that same SMTP object before Send.
 */
using MGC.Mail;
using System.Collections.Generic;
using TrackIt.Core.DAL.DataAccess;

using System.Net.Mail;
namespace TrackIt.Core.BLL.SystemNotification
{
    public class SystemNotification : Component
    {
        public SystemNotification(ApplicationContext applicationContext)
            : base(applicationContext)
        {

        }

        public void SendNotification(string fromAddress, string toAddress, string subject, string body, string ccAddress = null)
        {
            MailMessage message = BuildMessage(fromAddress, toAddress, subject, body, ccAddress);
            SendNotification(message);
        }

        public void SendNotification(MailMessage message)
        {
            SMTP s = new SMTP(ApplicationContext.MetaData);
            s.Send(message);
        }

        public void SendNotification(string fromAddress, string toAddress, string subject, string body, List<string> testMailConfig, string ccAddress = null)
        {
            MailMessage message = BuildMessage(fromAddress, toAddress, subject, body, ccAddress);
            SMTP s = new SMTP(ApplicationContext.MetaData);
            // Must come before Send, on the same instance, for the test settings to be part of
            // that send.
            s.PrepareTestMailConfig(testMailConfig);
            s.Send(message);
        }

        private static MailMessage BuildMessage(string fromAddress, string toAddress, string subject, string body, string ccAddress = null)
        {
            // Instantiate the message
            MailMessage message = new MailMessage(fromAddress, toAddress, subject, body);

            // The CC is added only when it has text, so a null or empty value leaves the message
            // without a CC.
            if (!string.IsNullOrEmpty(ccAddress))
            {
                message.CC.Add(ccAddress);
            }
            return message;
        }
    }
}

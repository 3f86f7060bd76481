/*
 * Sends mail through SystemNotification to two in-process SMTP servers on loopback, each on a
 * random port. One server is reached through the SMTPCONFIG system property and the other only
 * through an explicit settings list, so where each message lands shows which settings path was
 * used. The test polls until delivery completes and only then inspects the received mail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading;
using NAMWORKLib;
using Xunit;

namespace TrackIt.Core.BLL.Tests.Core
{
    public class NotificationTests
    {
        [Fact]
        public void SendNotification()
        {
            using (var stored = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build())
            using (var test = netDumbster.smtp.Configuration.Configure().WithAddress(IPAddress.Loopback).WithRandomPort().Build())
            using (var db = new TestDatabase())
            {
                var context = db.Login();
                var worker = new NamWorker();
                // The property is a comma-joined list of host, port, two fixed values and two
                // values passed through SetWorker2.
                context.MetaData.SysProps.set_SysProp("SMTPCONFIG",
                    string.Join(",", "127.0.0.1", stored.Configuration.Port, "0", "1", worker.SetWorker2("mailer"), worker.SetWorker2("p,w")));
                using (var notification = new SystemNotification.SystemNotification(context))
                {
                    // The comma-separated recipient string becomes separate To addresses, kept in
                    // order, and the final argument becomes the only Cc.
                    notification.SendNotification("desk@example.com", "bob@example.com,ann@example.com", "Incident 7", "Assigned to you", "carl@example.com");
                    notification.SendNotification(new MailMessage("desk@example.com", "dana@example.com", "Direct", "Body"));
                    // The explicit list overrides the stored settings for this one call, so only
                    // the second server receives this message.
                    notification.SendNotification("desk@example.com", "erin@example.com", "Test", "Testing",
                        new List<string> { "127.0.0.1", test.Configuration.Port.ToString(), "0", "0", "", "" });
                    // An empty recipient string throws an ArgumentException or one of its
                    // subtypes.
                    Assert.ThrowsAny<ArgumentException>(() => notification.SendNotification("desk@example.com", "", "Empty", "Body"));
                }

                // Waits at most 50 × 100 ms = 5 seconds for all three messages, because the
                // servers receive mail in the background.
                for (var i = 0; i < 50 && stored.ReceivedEmailCount + test.ReceivedEmailCount < 3; i++)
                    Thread.Sleep(100);
                Assert.Equal(new[] { "Direct", "Incident 7" }, stored.ReceivedEmail.Select(m => m.Subject).OrderBy(s => s));
                var first = stored.ReceivedEmail.Single(m => m.Subject == "Incident 7");
                Assert.Equal(new[] { "bob@example.com", "ann@example.com" }, first.ToAddresses.Select(a => a.Address));
                Assert.Equal("carl@example.com", Assert.Single(first.CcAddresses).Address);
                Assert.Equal("erin@example.com", Assert.Single(Assert.Single(test.ReceivedEmail).ToAddresses).Address);
            }
        }
    }
}

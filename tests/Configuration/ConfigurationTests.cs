/*
 * Checks the Configuration business object and the Services class against seeded TestDatabase
 * instances: user configuration, mail boxes, preview reports, lookup records, translations, form
 * templates and service control. Open builds a Configuration on a fresh login unless a context is
 * passed, which the translation test needs so it can watch that same context's resource manager.
 * The Servers rows supply the server name that new mail boxes take and the service list that
 * Services reads. With no Windows service controller reachable, starting or stopping a service
 * fails with an exception, which the tests expect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.BLL.Administration;
using TrackIt.Core.DAL.BOM.Configuration;
using TrackIt.Core.DAL.DataAccess;
using Xunit;
using FormTemplate = TrackIt.Core.DAL.BOM.FormTemplate.FormTemplate;

namespace TrackIt.Core.BLL.Tests.Configuration
{
    public class ConfigurationTests
    {
        // The program's services: a job and a mail service on APP01, service management on APP02,
        // and an application row that is no service of the list.
        private const string Servers =
            "INSERT INTO NAMSYSSERVERS (SERVER_NAME, SERVICENAME, SERVICETYPE) VALUES ('APP01', 'TrackItJob', 1), ('APP01', 'TrackItMail', 2), ('APP02', 'TrackItSM', 6), ('WEB01', 'TrackItWeb', 0);";

        /// <summary>
        /// A passed context is used as is; otherwise each call logs in anew.
        /// </summary>
        private static BLL.Configuration.Configuration Open(TestDatabase db, ApplicationContext context = null)
        {
            return new BLL.Configuration.Configuration(context ?? db.Login());
        }

        [Fact]
        public void UserConfigurationIsReadByUserAndSaved()
        {
            // The staff id holds a doubled quote, so the lookup must cope with a quote in the name
            // it is given.
            using (var db = new TestDatabase("INSERT INTO NAMSYSCSCONFIG (SEQUENCE, COMPANY_NAME, WEBSTAFFID, WEBSTAFFPWD, WEBGROUPID, ISPASSWORDREQ) VALUES (1, 'Acme', 'o''neil', 'pw', 'STAFF', 1);"))
            using (var configuration = Open(db))
            {
                var user = configuration.GetUserConfiguration("o'neil");
                Assert.Equal("Acme STAFF pw True", $"{user.CompanyName} {user.WebGroupId} {user.WebStaffPassword} {user.IsPasswordRequired}");
                Assert.Null(configuration.GetUserConfiguration("bob"));

                user.CompanyName = "Acme Ltd";
                configuration.PersistConfiguration(user);
                // The static overload reads with only a DSN and connection string, confirming the
                // rename reached the database.
                var raw = BLL.Configuration.Configuration.GetUserConfiguration("o'neil", db.Connection.DSN, db.Connection.ConnectionString);
                Assert.Equal("Acme Ltd STAFF pw True", $"{raw.CompanyName} {raw.WebGroupId} {raw.WebStaffPassword} {raw.IsPasswordRequired}");
                Assert.Null(BLL.Configuration.Configuration.GetUserConfiguration("bob", db.Connection.DSN, db.Connection.ConnectionString));
            }
        }

        [Fact]
        public void MailBoxesAreSavedForTheMailServerListedAndDeleted()
        {
            using (var db = new TestDatabase(Servers + "INSERT INTO MAILBOXINFO (SEQUENCE, BRSERVER, MAILSERVER) VALUES (1, 'other', 'mx.example.com');"))
            using (var configuration = Open(db))
            {
                // BuildMailBox supplies the defaults; the test fills in the rest.
                var box = configuration.BuildMailBox();
                box.MailServer = "imap.example.com";
                box.Port = 993;
                box.Ssl = true;
                box.UserId = "help@example.com";
                box.Password = "secret";
                var saved = configuration.PersistMailBox(box);
                // The box takes id 2 after the seeded row 1, its BrServer is the lower-cased name
                // of the server hosting the mail service, and Active defaults to false.
                Assert.Equal("2 app01 imap.example.com 993 True False", $"{saved.Id} {saved.BrServer} {saved.MailServer} {saved.Port} {saved.Ssl} {saved.Active}");

                var second = configuration.PersistMailBox(new MailBox { MailServer = "pop.example.com", Active = true });
                saved.Port = 143;
                configuration.PersistMailBox(saved);
                Assert.Equal(143, configuration.GetMailBox(2).Port);
                Assert.Null(configuration.GetMailBox(9));
                // Only boxes of that server come back; seeded row 1 belongs to another server.
                Assert.Equal(new[] { 2, 3 }, configuration.GetMailBoxes("app01").Select(b => b.Id));

                configuration.DeleteMailBoxes(new List<int> { 2, 3 });
                Assert.Empty(configuration.GetMailBoxes("app01"));
                // Deleting ids that are already gone throws, with the ids in the message;
                // persisting the deleted box 3 throws likewise.
                var gone = Assert.Throws<Exception>(() => configuration.DeleteMailBoxes(new List<int> { 2, 3 }));
                Assert.Equal("GetDBManager failed: Failed to Delete record(s): 2, 3", gone.Message);
                var missing = Assert.Throws<Exception>(() => configuration.PersistMailBox(second));
                Assert.Equal("GetDBManager failed: Failed to Persist record: 3", missing.Message);
            }
        }

        [Fact]
        public void PreviewReportsOfAModuleAndCategory()
        {
            using (var db = new TestDatabase(
                "INSERT INTO SMSYSREPORTS (SEQUENCE, MODULESEQ, CATEGORY, TITLE) VALUES (1, 24, 2, 'Ticket'), (2, 24, 3, 'Other'), (3, 27, 2, 'Order'), (4, 24, 2, 'Ticket 2');"))
            using (var configuration = Open(db))
            {
                // Filtering on module 24 and category 2 excludes row 2 (other category) and row 3
                // (other module); the order is not relied on.
                Assert.Equal(new[] { "Ticket", "Ticket 2" }, configuration.GetPreviewReports(24, 2).Select(r => r.Title).OrderBy(t => t));
            }
        }

        [Fact]
        public void LookupsReturnEnabledRecordsAndTheCategoryPath()
        {
            using (var db = new TestDatabase(
                "INSERT INTO _CATEGORY_ (SEQUENCE, NAME, PARENT, \"_INACTIVE_:\") VALUES (1, 'Hardware', NULL, 0), (5, 'Printers', 1, 0), (12, 'Toner', 5, 0), (7, 'Fax', 1, 1), (8, 'Old', NULL, 1);" +
                "INSERT INTO _LOCATION_ (SEQUENCE, NAME, DELETED) VALUES (1, 'HQ', 0), (2, 'Closed', 1);" +
                "INSERT INTO _DEPARTMENT_ (SEQUENCE, NAME, DELETED) VALUES (1, 'Sales', 0), (2, 'Gone', 1);" +
                "INSERT INTO _REQUESTOR_ (SEQUENCE, NAME, INACTIVE) VALUES (1, 'ann', 0), (2, 'carl', 1);"))
            using (var configuration = Open(db))
            {
                // With no argument the top-level categories come back, inactive 8 included;
                // passing false leaves it out.
                Assert.Equal(new[] { 1, 8 }, configuration.GetCategories().Select(c => c.Id));
                Assert.Equal(new[] { 1 }, configuration.GetCategories(0, false).Select(c => c.Id));
                // A parent id gives its children, with inactive 7 included unless false is passed.
                Assert.Equal(new[] { 5, 7 }, configuration.GetCategories(1).Select(c => c.Id));
                Assert.Equal(new[] { 5 }, configuration.GetCategories(1, false).Select(c => c.Id));
                // A raw where clause is accepted as given.
                Assert.Equal(new[] { 12 }, configuration.GetCategories("\"NAME\" LIKE 'T%'").Select(c => c.Id));
                Assert.Equal("Printers 1", $"{configuration.GetCategory(5).Name} {configuration.GetCategory(5).Parent}");
                // Single lookups return null for inactive or deleted records.
                Assert.Null(configuration.GetCategory(7));
                Assert.Equal("HQ", configuration.GetLocation(1).Name);
                Assert.Null(configuration.GetLocation(2));
                Assert.Equal("Sales", configuration.GetDepartment(1).Name);
                Assert.Null(configuration.GetDepartment(2));
                Assert.Equal("ann", configuration.GetUser(1).LoginName);
                Assert.Null(configuration.GetUser(2));
                // The path of 12 holds itself and its ancestors 5 and 1, in no relied-on order; an
                // unknown id gives an empty path.
                Assert.Equal(new[] { 1, 5, 12 }, configuration.GetCategoryPath(12).OrderBy(i => i));
                Assert.Empty(configuration.GetCategoryPath(99));
            }
        }

        [Fact]
        public void TranslationsAreSavedAndReloadTheResources()
        {
            using (var db = new TestDatabase(
                "INSERT INTO NAMSYSLANGUAGES (SEQUENCE, NAME, CULTURE) VALUES (2, 'French', 'fr-FR');" +
                "INSERT INTO NAMSYSRESOURCES (ID, TYPE, TEXT) VALUES (500, 0, 'Save');"))
            {
                // The context's language is French, so its resource manager is the one the saves
                // must update.
                var context = new ApplicationContext(db.Connection, "ADMIN", null, "French");
                using (var configuration = Open(db, context))
                {
                    // English is listed though not seeded.
                    Assert.Equal(new[] { "English", "French" }, configuration.GetLanguages().Select(l => l.Name));
                    // With no French text yet, the stored text of 500 is returned.
                    Assert.Equal("Save", context.ResourceManager.GetLocalizedString(500));

                    // Type 1 messages are UI texts: saving refreshes the resource manager, and 501
                    // is added as a new message.
                    configuration.PersistTranslationMessages(new List<TranslationsConfiguration>
                    {
                        new TranslationsConfiguration { MessageId = 500, MessageCauseType = 1, LanguageId = 2, Text = "Enregistrer" },
                        new TranslationsConfiguration { MessageId = 501, MessageCauseType = 1, LanguageId = 2, Text = "Annuler" }
                    }, "2");
                    Assert.Equal("Enregistrer", context.ResourceManager.GetLocalizedString(500));
                    Assert.Equal(new[] { "Annuler", "Enregistrer" }, configuration.GetTranslationByMessageType(1, 2).Select(t => t.Text).OrderBy(t => t));

                    // An error message is saved but not shown as a UI text; an unknown type is
                    // refused, and nothing saved.
                    configuration.PersistTranslationMessages(new List<TranslationsConfiguration> { new TranslationsConfiguration { MessageId = 500, MessageCauseType = 2, LanguageId = 2, Text = "Erreur" } }, "2", "2");
                    // Type 9 is refused with NotSupportedException, and the empty list for type 9
                    // below shows nothing was written.
                    Assert.Throws<NotSupportedException>(() => configuration.PersistTranslationMessages(
                        new List<TranslationsConfiguration> { new TranslationsConfiguration { MessageId = 9, MessageCauseType = 9, LanguageId = 2, Text = "x" } }, "2", "9"));
                    // The type 2 save left the UI text of 500 untouched.
                    Assert.Equal("Enregistrer", context.ResourceManager.GetLocalizedString(500));
                    Assert.Single(configuration.GetTranslationByMessageType(2, 2));
                    Assert.Empty(configuration.GetTranslationByMessageType(9, 2));
                }
            }
        }

        [Fact]
        public void FormTemplatesAreFoundAndSavedWithTheirGroups()
        {
            using (var db = new TestDatabase("INSERT INTO _TEMPLATE_ (SEQUENCE, NAME, MODULESEQ, MARKFORDELETION) VALUES (1, 'Printer', 24, 0), (2, 'Retired', 24, 1), (3, 'Order', 27, 0);"))
            using (var configuration = Open(db))
            {
                // With a nonzero id the name is ignored; with id 0 the lookup goes by name.
                Assert.Equal("Printer", configuration.GetFormTemplate(1, null).Name);
                Assert.Equal(3, configuration.GetFormTemplate(0, "Order").Id);
                // Listing by module skips template 2, marked for deletion, and template 3 of
                // module 27.
                Assert.Equal(new[] { 1 }, configuration.GetFormTemplate(24).Select(t => t.Id));

                // The second argument 0 means no source template; the new one takes id 4.
                var saved = configuration.PersistFormTemplate(new FormTemplate { Name = "Network", Module = 24, AllGroup = 0, Groups = new List<int> { 1, 2 } }, 0);
                Assert.Equal(4, saved.Id);
                Assert.Equal(new[] { 1, 4 }, configuration.GetFormTemplate(24).Select(t => t.Id));
                // One access row per group, read back as a comma list.
                Assert.Equal("1,2", db.Scalar("SELECT GROUP_CONCAT(GROUPSEQ) FROM TEMPLATEACCESS WHERE TEMPLATESEQ = 4"));

                // A template saved from another with no groups of its own takes the other's; one
                // for all groups keeps no list.
                configuration.PersistFormTemplate(new FormTemplate { Name = "Network copy", Module = 24, AllGroup = 0 }, 4);
                Assert.Equal("1,2", db.Scalar("SELECT GROUP_CONCAT(GROUPSEQ) FROM TEMPLATEACCESS WHERE TEMPLATESEQ = 5"));
                saved.Groups = new List<int> { 2 };
                // Template 4 now has groups of its own, so its list is replaced by 2.
                configuration.PersistFormTemplate(saved, 4);
                configuration.PersistFormTemplate(new FormTemplate { Name = "Everyone", Module = 24, AllGroup = 1, Groups = new List<int> { 1 } }, 0);
                // Template 6 is for all groups, so it has no access rows, the query yields nothing
                // and its entry is empty.
                Assert.Equal("2|1,2|", string.Join("|", new[] { 4, 5, 6 }.Select(t => db.Scalar("SELECT GROUP_CONCAT(GROUPSEQ) FROM TEMPLATEACCESS WHERE TEMPLATESEQ = " + t))));
            }
        }

        [Fact]
        public void ServicesAreListedAndCannotBeControlledWithoutWindows()
        {
            using (var db = new TestDatabase(Servers))
            using (var services = new Services(db.Login()))
            {
                // Server names come back lower-cased, and the type 0 row is left out.
                Assert.Equal("app01 TrackItJob Job|app01 TrackItMail Mail|app02 TrackItSM ServiceManagement",
                    string.Join("|", services.GetServices(false).Select(s => $"{s.ServerName} {s.ServiceName} {s.ServiceType}")));
                // Without a service controller every state is UnKnown.
                Assert.All(services.GetServices(), s => Assert.Equal(ServiceState.UnKnown, s.ServiceState));
                Assert.Equal("TrackItMail", services.GetService(ServiceType.Mail, false).ServiceName);
                // No Page service is listed, so the result is null.
                Assert.Null(services.GetService(ServiceType.Page));

                // Starting or stopping a listed service fails when no controller is found; an
                // unlisted service fails earlier with a different message.
                Assert.StartsWith("Could not obtain ServiceController instance for 'TrackItMail'", Assert.Throws<Exception>(() => services.StartService(ServiceType.Mail)).Message);
                Assert.StartsWith("Could not obtain ServiceController instance for 'TrackItJob'", Assert.Throws<Exception>(() => services.StopService(ServiceType.Job)).Message);
                Assert.Equal("Could not obtain service info for 'Page' service", Assert.Throws<Exception>(() => services.StartService(ServiceType.Page)).Message);
            }
        }
    }
}

using System;
using System.Data;
using SDE.Data;

namespace TrackIt.Core.DAL.BOM.Configuration
{
    /// <summary>
    /// The web staff account of a user: password, web group, whether a password is asked for,
    /// company name (module 951, table NAMSYSCSCONFIG).
    /// </summary>
    [Serializable]
    public class UserConfiguration : BOMObject
    {
        public static int ModuleSequence => 951;

        public UserConfiguration()
        {
        }

        public UserConfiguration(string user, string webStaffPwd, string webGroupId, bool isPasswordRequired, string companyName)
        {
            this.User = user;
            this.WebStaffPassword = webStaffPwd;
            this.WebGroupId = webGroupId;
            this.IsPasswordRequired = isPasswordRequired;
            this.CompanyName = companyName;
        }

        [ModuleField(2)]
        public string CompanyName { get; set; }

        [ModuleField(3)]
        public string User { get; set; }

        [ModuleField(4)]
        public string WebStaffPassword { get; set; }

        [ModuleField(5)]
        public string WebGroupId { get; set; }

        [ModuleField(6)]
        public bool IsPasswordRequired { get; set; }
    }

    /// <summary>
    /// A mailbox the mail monitor reads (a row of MAILBOXINFO), for the mail service's server
    /// (BRSERVER).
    /// </summary>
    [Serializable]
    public class MailBox : BOMObject
    {
        public MailBox()
        {
        }

        /// <summary>
        /// The mailbox of the reader's current row.
        /// </summary>
        public MailBox(IDataRecord reader)
        {
            Func<string, object> value = name => reader[name] == DBNull.Value ? null : reader[name];
            this.Id = Convert.ToInt32(value("SEQUENCE"));
            this.BrServer = Convert.ToString(value("BRSERVER"));
            this.MailBoxType = Convert.ToInt32(value("MAILBOXTYPE"));
            this.MailServer = Convert.ToString(value("MAILSERVER"));
            this.Ssl = Convert.ToInt32(value("SSL")) != 0;
            this.Port = Convert.ToInt32(value("PORT"));
            this.Trace = Convert.ToInt32(value("TRACE")) != 0;
            this.Active = Convert.ToInt32(value("ACTIVE")) != 0;
            this.UserId = Convert.ToString(value("USERID"));
            this.Password = Convert.ToString(value("PASSWORD"));
        }

        public string BrServer { get; set; }
        public int MailBoxType { get; set; }
        public string MailServer { get; set; }
        public bool Ssl { get; set; }
        public int Port { get; set; }
        public bool Trace { get; set; }
        public bool Active { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The update of an existing mailbox, with the markers of the insert.
        /// </summary>
        public string UpdateSql => @"UPDATE ""MAILBOXINFO"" SET ""BRSERVER"" = ?BRSERVER, ""MAILBOXTYPE"" = ?MAILBOXTYPE, ""MAILSERVER"" = ?MAILSERVER,
                    ""USERID"" = ?USERID, ""PASSWORD"" = ?MAILPASSWORD, ""SSL"" = ?SSL, ""PORT"" = ?PORT, ""TRACE"" = ?MAILTRACE, ""ACTIVE"" = ?ACTIVE
                    WHERE ""SEQUENCE"" = ?SEQUENCE;";

        /// <summary>
        /// The sequence a new mailbox takes: one above the highest.
        /// </summary>
        public int GetNextRecNum(DBManager dbManager)
        {
            return Convert.ToInt32(dbManager.ExecuteScalar(@"SELECT MAX(""SEQUENCE"") FROM ""MAILBOXINFO""") ?? 0) + 1;
        }

        /// <summary>
        /// Gives the command the mailbox's values under the markers of the insert and the update.
        /// </summary>
        public void CreateParameters(string brServer, int id, DBManager dbManager, ref IDbCommand dbCommand)
        {
            dbManager.CreateDBParameter(dbCommand, "?SEQUENCE", id);
            dbManager.CreateDBParameter(dbCommand, "?BRSERVER", brServer);
            dbManager.CreateDBParameter(dbCommand, "?MAILBOXTYPE", this.MailBoxType);
            dbManager.CreateDBParameter(dbCommand, "?MAILSERVER", this.MailServer);
            dbManager.CreateDBParameter(dbCommand, "?USERID", this.UserId);
            dbManager.CreateDBParameter(dbCommand, "?MAILPASSWORD", this.Password);
            dbManager.CreateDBParameter(dbCommand, "?SSL", this.Ssl ? 1 : 0);
            dbManager.CreateDBParameter(dbCommand, "?PORT", this.Port);
            dbManager.CreateDBParameter(dbCommand, "?MAILTRACE", this.Trace ? 1 : 0);
            dbManager.CreateDBParameter(dbCommand, "?ACTIVE", this.Active ? 1 : 0);
        }
    }

    public enum TranslationsConfigurationField
    {
        MessageId = 2,
        MessageCauseType = 3,
        LanguageId = 4,
        Text = 5
    }

    /// <summary>
    /// A message translated into a language: its id, its type (MGCResManager.enumResourceType)
    /// and text (module 952, table NAMSYSTRANSLATIONS).
    /// </summary>
    [Serializable]
    public class TranslationsConfiguration : BOMObject
    {
        public static int ModuleSequence => 952;

        [ModuleField((int)TranslationsConfigurationField.MessageId)]
        public int MessageId { get; set; }

        [ModuleField((int)TranslationsConfigurationField.MessageCauseType)]
        public int MessageCauseType { get; set; }

        [ModuleField((int)TranslationsConfigurationField.LanguageId)]
        public int LanguageId { get; set; }

        [ModuleField((int)TranslationsConfigurationField.Text)]
        public string Text { get; set; }
    }

    /// <summary>
    /// A language messages are translated into, with its culture (module 953, table NAMSYSLANGUAGES).
    /// </summary>
    [Serializable]
    public class Languages : BOMObject
    {
        public static int ModuleSequence => 953;

        [ModuleField(2)]
        public string Name { get; set; }

        [ModuleField(3)]
        public string Culture { get; set; }
    }

    /// <summary>
    /// A system property as a record (module 954 over NAMSYSPROPERTIES).
    /// </summary>
    [Serializable]
    public class SystemSettingNamSysProperty : BOMObject
    {
        public static int ModuleSequence => 954;

        /// <summary>
        /// Field sequences of the module.
        /// </summary>
        public const int NameField = 2;

        [ModuleField(NameField)]
        public string Name { get; set; }

        [ModuleField(3)]
        public string Value { get; set; }
    }

    /// <summary>
    /// A holiday of the holiday list: a fixed date, or a yearly rule (the nth weekday of a month).
    /// </summary>
    [Serializable]
    public class Holidays
    {
        public int sequence { get; set; }
        public string DescriptionName { get; set; }
        public int Length { get; set; }

        /// <summary>
        /// The date in the user's culture, or the rule in words.
        /// </summary>
        public string Date { get; set; }
        public DateTime StartDate { get; set; }

        /// <summary>
        /// The rule's ordinal, weekday and month codes.
        /// </summary>
        public int Param1 { get; set; }
        public int Param2 { get; set; }
        public int Param3 { get; set; }
        public string Param4Ext { get; set; }
    }
}

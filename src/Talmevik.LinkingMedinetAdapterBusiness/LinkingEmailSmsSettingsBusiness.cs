/*
 * Writes a fixed set of SMS and email settings as key/value rows in a Clinic table, one upsert
 * statement per key, and runs them all as one batch. The public update method picks a script
 * builder and a database helper by the IsWorkingWithPracnet flag. Both builders produce the same
 * text from the shared template and the quote-escaping helper. String values are escaped and
 * quoted, while booleans and integers are formatted straight into the script. Nothing is kept
 * between calls.
 */
using System;
using System.Data.SqlClient;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterUtils;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// Holds no instance state: each call builds its script from its own arguments alone.
    /// </summary>
    public class LinkingEmailSmsSettingsBusiness : ILinkingEmailSmsSettingsBusiness
    {
        #region private definitions
        /// <summary>
        /// Upsert for one key, where {0} is the Parameter name and {1} the Value, both inside
        /// single quotes, so {1} must already have its quotes doubled. If no row has that Parameter
        /// a row is inserted, otherwise its Value is overwritten, so running the batch twice still
        /// leaves one row per key. The trailing line break keeps the statements apart when all
        /// twenty are joined into one text.
        /// </summary>
        private const string UpdateGlobalSettingValueTemplate =
            "if not exists (select * from Clinic where Parameter='{0}') BEGIN    INSERT INTO Clinic ([Parameter], [Value]) VALUES ('{0}', '{1}') end else begin    update Clinic set Value='{1}' where Parameter='{0}' end \r\n";

        /// <summary>
        /// Doubles each single quote so the value stays one literal inside the template's quotes,
        /// e.g. O'Neil becomes O''Neil. Returns null for null, but the callers here substitute the
        /// text NULL first, so they never pass null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region Public Function

        /// <summary>
        /// Returns true once the script has run, and any failure in building or running it
        /// propagates as an exception, so false is never returned. All twenty settings go out in a
        /// single ExecNonQuery call.
        /// </summary>
        public bool UpdateEmailSmsSettingsInfo(string SMSUserName, string SMSPassword, bool SMSUseProxy, string SMSProxyHostname, string SMSProxyPort, bool SMSProxyUseDefaultCredentials, string SMSProxyUsername, string SMSProxyPassword, string SMSProxyDomain, string EmailServer, int EmailServerPort, string EmailSender, string EmailPassword, string EmailTitle, string EmailReply, string DisplayEmailSender, bool EmailUseSSL, bool EmailUseDefaultCredentials, bool EmailShowOnMainScreen, int MaxSizeOfAttach)
        {
            try
            {
                var updateScript = string.Empty;
                // When the flag is set, the Medinet builder's script runs on the Medinet helper;
                // otherwise the Pracnet builder's script runs on the Pracnet helper. The two
                // builders emit identical text, so only the target database differs.
                if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    updateScript = GenerateUpdateMedinetEmailSmsSettingsScript(SMSUserName, SMSPassword, SMSUseProxy, SMSProxyHostname, SMSProxyPort, SMSProxyUseDefaultCredentials, SMSProxyUsername, SMSProxyPassword, SMSProxyDomain, EmailServer, EmailServerPort, EmailSender, EmailPassword, EmailTitle, EmailReply, DisplayEmailSender, EmailUseSSL, EmailUseDefaultCredentials, EmailShowOnMainScreen, MaxSizeOfAttach);
                    DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(updateScript);
                }
                else
                {
                    updateScript = GenerateUpdatePracnetEmailSmsSettingsScript(SMSUserName, SMSPassword, SMSUseProxy, SMSProxyHostname, SMSProxyPort, SMSProxyUseDefaultCredentials, SMSProxyUsername, SMSProxyPassword, SMSProxyDomain, EmailServer, EmailServerPort, EmailSender, EmailPassword, EmailTitle, EmailReply, DisplayEmailSender, EmailUseSSL, EmailUseDefaultCredentials, EmailShowOnMainScreen, MaxSizeOfAttach);
                    DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(updateScript);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Concatenates one upsert per setting in a fixed order. A null string argument becomes the
        /// four-character text NULL before escaping, so the stored Value is the string 'NULL' and
        /// not a SQL NULL. Booleans are formatted as True or False and integers by plain ToString,
        /// e.g. EmailServerPort 587 becomes '587'.
        /// </summary>
        private string GenerateUpdatePracnetEmailSmsSettingsScript(string SMSUserName, string SMSPassword, bool SMSUseProxy, string SMSProxyHostname, string SMSProxyPort,
            bool SMSProxyUseDefaultCredentials, string SMSProxyUsername, string SMSProxyPassword, string SMSProxyDomain,
            string EmailServer, int EmailServerPort, string EmailSender, string EmailPassword, string EmailTitle,
            string EmailReply, string DisplayEmailSender, bool EmailUseSSL, bool EmailUseDefaultCredentials,
            bool EmailShowOnMainScreen, int MaxSizeOfAttach)
        {
            // Setting keys are literals that enter the script unescaped, so any new key must not
            // contain a single quote.
            return string.Empty
                   + string.Format(UpdateGlobalSettingValueTemplate, "SMSUserName", EscapeSqlValue(SMSUserName ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "SMSPassword", EscapeSqlValue(SMSPassword ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "SMSUseProxy", SMSUseProxy)
                   + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyHostname", EscapeSqlValue(SMSProxyHostname ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyPort", EscapeSqlValue(SMSProxyPort ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyUseDefaultCredentials", SMSProxyUseDefaultCredentials)
                   + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyUsername", EscapeSqlValue(SMSProxyUsername ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyPassword", EscapeSqlValue(SMSProxyPassword ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyDomain", EscapeSqlValue(SMSProxyDomain ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "EmailServer", EscapeSqlValue(EmailServer ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "EmailServerPort", EmailServerPort)
                   + string.Format(UpdateGlobalSettingValueTemplate, "EmailSender", EscapeSqlValue(EmailSender ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "EmailPassword", EscapeSqlValue(EmailPassword ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "EmailTitle", EscapeSqlValue(EmailTitle ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "EmailReply", EscapeSqlValue(EmailReply ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "DisplayEmailSender", EscapeSqlValue(DisplayEmailSender ?? "NULL"))
                   + string.Format(UpdateGlobalSettingValueTemplate, "EmailUseSSL", EmailUseSSL)
                   + string.Format(UpdateGlobalSettingValueTemplate, "EmailUseDefaultCredentials", EmailUseDefaultCredentials)
                   + string.Format(UpdateGlobalSettingValueTemplate, "EmailShowOnMainScreen", EmailShowOnMainScreen)
                   + string.Format(UpdateGlobalSettingValueTemplate, "MaxSizeOfAttach", MaxSizeOfAttach);
        }

        /// <summary>
        /// Builds the same twenty statements as the Pracnet builder, key for key and in the same
        /// order, so a change to the keys or their formatting has to be made in both methods to
        /// keep the two databases alike.
        /// </summary>
        private string GenerateUpdateMedinetEmailSmsSettingsScript(string SMSUserName, string SMSPassword, bool SMSUseProxy, string SMSProxyHostname, string SMSProxyPort, bool SMSProxyUseDefaultCredentials, string SMSProxyUsername, string SMSProxyPassword, string SMSProxyDomain, string EmailServer, int EmailServerPort, string EmailSender, string EmailPassword, string EmailTitle, string EmailReply, string DisplayEmailSender, bool EmailUseSSL, bool EmailUseDefaultCredentials, bool EmailShowOnMainScreen, int MaxSizeOfAttach)
        {
            return string.Empty
        + string.Format(UpdateGlobalSettingValueTemplate, "SMSUserName", EscapeSqlValue(SMSUserName ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "SMSPassword", EscapeSqlValue(SMSPassword ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "SMSUseProxy", SMSUseProxy)
        + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyHostname", EscapeSqlValue(SMSProxyHostname ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyPort", EscapeSqlValue(SMSProxyPort ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyUseDefaultCredentials", SMSProxyUseDefaultCredentials)
        + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyUsername", EscapeSqlValue(SMSProxyUsername ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyPassword", EscapeSqlValue(SMSProxyPassword ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "SMSProxyDomain", EscapeSqlValue(SMSProxyDomain ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "EmailServer", EscapeSqlValue(EmailServer ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "EmailServerPort", EmailServerPort)
        + string.Format(UpdateGlobalSettingValueTemplate, "EmailSender", EscapeSqlValue(EmailSender ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "EmailPassword", EscapeSqlValue(EmailPassword ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "EmailTitle", EscapeSqlValue(EmailTitle ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "EmailReply", EscapeSqlValue(EmailReply ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "DisplayEmailSender", EscapeSqlValue(DisplayEmailSender ?? "NULL"))
        + string.Format(UpdateGlobalSettingValueTemplate, "EmailUseSSL", EmailUseSSL)
        + string.Format(UpdateGlobalSettingValueTemplate, "EmailUseDefaultCredentials", EmailUseDefaultCredentials)
        + string.Format(UpdateGlobalSettingValueTemplate, "EmailShowOnMainScreen", EmailShowOnMainScreen)
        + string.Format(UpdateGlobalSettingValueTemplate, "MaxSizeOfAttach", MaxSizeOfAttach);
        }

        #endregion
    }
}

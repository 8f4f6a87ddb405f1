/*
 * Declares one call that pushes SMS, proxy and email settings as loose arguments rather than as a
 * data contract.
 */
namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingEmailSmsSettingsBusiness
    {
        /// <summary>
        /// All twenty arguments are positional, and many adjacent ones are strings, so swapped
        /// values still compile. Named arguments keep a call readable.
        /// </summary>
        bool UpdateEmailSmsSettingsInfo(string SMSUserName, string SMSPassword, bool SMSUseProxy, string SMSProxyHostname, string SMSProxyPort, bool SMSProxyUseDefaultCredentials, string SMSProxyUsername, string SMSProxyPassword, string SMSProxyDomain, string EmailServer, int EmailServerPort, string EmailSender, string EmailPassword, string EmailTitle, string EmailReply, string DisplayEmailSender, bool EmailUseSSL, bool EmailUseDefaultCredentials, bool EmailShowOnMainScreen, int MaxSizeOfAttach);
    }
}

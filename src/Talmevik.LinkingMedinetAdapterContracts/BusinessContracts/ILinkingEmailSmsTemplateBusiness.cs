/*
 * Declares linking a Pracnet email or SMS template with a Medinet one under a replaceByPracnet
 * flag, and pushing one template's changes. Both return a bool.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingEmailSmsTemplateBusiness
    {
        bool LinkEmailSmsTemplateInfo(ILinkingEmailSmsTemplate pracnetObj, ILinkingEmailSmsTemplate medinetObj, bool replaceByPracnet);

        bool UpdateEmailSmsTemplateInfo(ILinkingEmailSmsTemplate emailSmsTemplate);
    }
}

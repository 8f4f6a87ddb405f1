/*
 * Declares linking a Pracnet letter head with a Medinet one under a replaceByPracnet flag, and
 * pushing one letter head's changes.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingLetterHeadBusiness
    {
        bool LinkLetterHeadInfo(ILinkingLetterHead pracnetObj, ILinkingLetterHead medinetObj, bool replaceByPracnet);

        bool UpdateLetterHeadInfo(ILinkingLetterHead letterHead);
    }
}

/*
 * Declares linking a Pracnet referral request with a Medinet one under a replaceByPracnet flag. It
 * also declares pushing changes through two bool overloads: one for a single request and one for a
 * list.
 */
using System.Collections.Generic;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingReferalRequestBusiness
    {
        bool LinkReferralRequestInfo(ILinkingReferalRequest pracnetObj, ILinkingReferalRequest medinetObj, bool replaceByPracnet);

        bool UpdateReferalRequestInfo(ILinkingReferalRequest referalRequest);

        bool UpdateReferalRequestInfo(IList<ILinkingReferalRequest> referalRequests);
    }
}

/*
 * Declares linking a Pracnet referral doctor with a Medinet one under a replaceByPracnet flag, and
 * pushing one doctor's changes.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingReferralDoctorBusiness
    {
        bool LinkReferralDoctorInfo(ILinkingReferralDoctor pracnetObj, ILinkingReferralDoctor medinetObj, bool replaceByPracnet);

        bool UpdateReferralDoctorInfo(ILinkingReferralDoctor referralDoctor);
    }
}

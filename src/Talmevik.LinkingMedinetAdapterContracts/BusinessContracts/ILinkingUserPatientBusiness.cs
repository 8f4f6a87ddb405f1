/*
 * Declares linking a Pracnet user-patient record with a Medinet one under a replaceByPracnet flag,
 * and pushing one record's changes.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingUserPatientBusiness
    {
        bool LinkUserPatientInfo(ILinkingUserPatient pracnetObj, ILinkingUserPatient medinetObj, bool replaceByPracnet);

        bool UpdateUserPatientInfo(ILinkingUserPatient userPatient);
    }
}

/*
 * Declares linking a Pracnet doctor or staff contact with a Medinet one under a replaceByPracnet
 * flag, and pushing one contact's changes.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingDoctorStaffBusiness
    {
        bool LinkDoctorStaffInfo(ILinkingDoctorStaff pracnetObj, ILinkingDoctorStaff medinetObj, bool replaceByPracnet);

        bool UpdateDoctorStaffInfo(ILinkingDoctorStaff doctorStaff);
    }
}

/*
 * Declares linking a pair of doctor locations and pushing changes, either for one location or for
 * a list.
 */
using System.Collections.Generic;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingDoctorLocationBusiness
    {
        /// <summary>
        /// replaceByPracnet defaults to true, so a caller that omits it gets the same call as
        /// passing true.
        /// </summary>
        bool LinkDoctorLocationInfo(ILinkingDoctorLocation pracnetObj, ILinkingDoctorLocation medinetObj, bool replaceByPracnet = true);

        bool UpdateDoctorLocationInfo(ILinkingDoctorLocation doctorLocation);

        bool UpdateDoctorLocationInfo(IList<ILinkingDoctorLocation> doctorLocations);
    }
}

/*
 * Declares linking a Pracnet vaccine code with a Medinet one under a replaceByPracnet flag, and
 * pushing one code's changes.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingVaccineCodeBusiness
    {
        bool LinkVaccineCodeInfo(ILinkingVaccineCode pracnetObj, ILinkingVaccineCode medinetObj, bool replaceByPracnet);

        bool UpdateVaccineCodeInfo(ILinkingVaccineCode vaccineCode);
    }
}

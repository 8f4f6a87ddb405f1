/*
 * Declares linking a Pracnet immunisation with a Medinet one under a replaceByPracnet flag, and
 * pushing one immunisation's changes.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingImmunisationBusiness
    {
        bool LinkImmunisationInfo(ILinkingImmunisation pracnetObj, ILinkingImmunisation medinetObj, bool replaceByPracnet);

        bool UpdateImmunisationInfo(ILinkingImmunisation immunisation);
    }
}

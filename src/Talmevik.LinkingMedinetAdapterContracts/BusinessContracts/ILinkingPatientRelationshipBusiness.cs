/*
 * Declares linking a Pracnet patient relationship with a Medinet one, and pushing one
 * relationship's changes.
 */
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingPatientRelationshipBusiness
    {
        /// <summary>
        /// replaceByPracnet defaults to true, so omitting it matches passing true.
        /// </summary>
        bool LinkPatientRelationshipInfo(ILinkingPatientRelationship pracnetObj, ILinkingPatientRelationship medinetObj, bool replaceByPracnet = true);

        bool UpdatePatientRelationshipInfo(ILinkingPatientRelationship patientRelationship);
    }
}

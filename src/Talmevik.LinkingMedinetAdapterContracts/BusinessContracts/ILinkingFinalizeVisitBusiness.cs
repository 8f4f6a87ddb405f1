/*
 * Declares one bool call taking an item string, an optional account type, a comment, a patient
 * GUID and an optional creator GUID.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingFinalizeVisitBusiness
    {
        bool UpdateFinalizeVisitInfo(string addedItems, Guid? accountTypeGuid, string comment, Guid medinetPatientGuid, Guid? linkedCreatedGUID);
    }
}

/*
 * Shape of a vaccine code record: a GUID, Name and Code with audit fields, where
 * LinkedVaccineCodeGuid is the only member a consumer can assign.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingVaccineCode
    {
        string LinkCode { get; }
        Guid? LinkedVaccineCodeGuid { get; set; }
        Guid GUID { get; }
        string Name { get; }
        string Code { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
    }
}

/*
 * A get-only view of a doctor location for linking: provider, LSP and SCP identifiers plus
 * nullable references to an employee, default letter head, business, business address, bank
 * account and payee provider. Any of those references may be absent.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingDoctorLocation
    {
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedDoctorLocationGuid { get; set; }
        Guid GUID { get; }
        string ProviderNum { get; }
        Guid? LinkedEmployeeGUID { get; }
        string LSPNum { get; }
        string DoctorLocationSCPId { get; }
        Guid? LinkedDefaultLetterHeadGUID { get; }
        Guid? LinkedBusinessGUID { get; }
        Guid? LinkedBusinessAddressGUID { get; }
        Guid? LinkedBankAccountGUID { get; }
        Guid? LinkedPayeeProviderGUID { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
    }
}

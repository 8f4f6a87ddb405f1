/*
 * A get-only view of a bank account for linking: its GUID, BSB, account number and name, merchant
 * ID, link code, audit GUIDs and dates.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingBankAccount
    {
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedBankAccountGuid { get; set; }
        Guid GUID { get; }
        string BSB { get; }
        string AccountNum { get; }
        string AccountName { get; }
        string MerchantID { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
    }
}

/*
 * A get-only view of a business address for linking: its GUID, owning business reference, branch,
 * street, postcode, suburb, state, contact numbers, email, note, colour, default flag, audit GUIDs
 * and dates.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingBusinessAddress
    {
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedBusinessAddressGuid { get; set; }
        Guid GUID { get; }
        /// <summary>
        /// Nullable, so an address may carry no business reference.
        /// </summary>
        Guid? LinkedBusinessGUID { get; }
        string BranchName { get; }
        string StreetAddress { get; }
        string Postcode { get; }
        string Suburb { get; }
        string State { get; }
        string WorkPhone { get; }
        string Email { get; }
        string FaxNumber { get; }
        string Note { get; }
        /// <summary>
        /// Nullable, so an address may have no colour. IsDefault below can never be unset.
        /// </summary>
        int? ApptBookColor { get; }
        bool IsDefault { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
    }
}

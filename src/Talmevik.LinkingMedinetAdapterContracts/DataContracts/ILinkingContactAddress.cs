/*
 * A get-only view of a contact address for linking: its GUID, street, postcode, suburb, state,
 * note, default flag, contact reference, audit GUIDs and dates. Its creation date is named
 * CreatedDate rather than RecordCreatedDate.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingContactAddress
    {
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedContactAddressGuid { get; set; }
        Guid GUID { get; }
        string StreetAddress { get; }
        string Postcode { get; }
        string Suburb { get; }
        string State { get; }
        string Note { get; }
        bool DefaultUse { get; }
        Guid? LinkedContactGUID { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        DateTime? CreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
        Guid? LinkedUpdatedGUID { get; }
    }
}

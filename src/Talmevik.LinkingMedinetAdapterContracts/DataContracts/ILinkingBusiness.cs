/*
 * A get-only view of a business for linking: its GUID, name, ACN, ABN, note, clinic code, link
 * code, audit GUIDs and dates.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingBusiness
    {
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedBusinessGuid { get; set; }
        Guid GUID { get; }
        string Name { get; }
        string ACN { get; }
        string ABN { get; }
        string Note { get; }
        string ClinicCode { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
    }
}

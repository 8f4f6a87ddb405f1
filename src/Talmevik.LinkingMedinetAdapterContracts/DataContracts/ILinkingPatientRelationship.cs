/*
 * A get-only view of a patient relationship for linking: a relative type, patient and relative
 * references, link code, audit GUIDs and dates.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingPatientRelationship
    {
        Guid GUID { get; }
        string RelativeType { get; }
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedPatientRelationshipGUID { get; set; }
        Guid? LinkedPatientGUID { get; }
        Guid? LinkedRelativeGUID { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? UpdatedDate { get; }
        DateTime? DeletedDate { get; }
    }
}

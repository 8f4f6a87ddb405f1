/*
 * Shape of a user-to-patient association keyed by GUID, pairing LinkedUserGUID with
 * LinkedPatientGUID, plus audit fields.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingUserPatient
    {
        Guid GUID { get; }
        string LinkCode { get; }
        /// <summary>
        /// Only settable member, so the linked association GUID can be stored on an instance after
        /// it is read.
        /// </summary>
        Guid? LinkedUserPatientGUID { get; set; }
        Guid? LinkedUserGUID { get; }
        Guid? LinkedPatientGUID { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
    }
}

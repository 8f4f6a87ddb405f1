/*
 * A get-only view of an immunisation for linking: vaccine name, batch, sequence, consent, site,
 * comment, vaccine code, date and a given-here flag. It carries nullable references to a patient,
 * doctor, service doctor and vaccinator, plus audit GUIDs and dates. The vaccine is held as a code
 * string, not as a linked GUID.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingImmunisation
    {
        Guid GUID { get; }
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedImmunisationGuid { get; set; }
        string LinkedVaccineName { get; }
        string LinkedBatch { get; }
        /// <summary>
        /// A nullable byte, so the sequence is unset or in the range 0 to 255.
        /// </summary>
        byte? LinkedSequence { get; }
        string ConsentProvider { get; }
        string SiteCode { get; }
        string LinkedComment { get; }
        string VaccineCode { get; }
        Guid? LinkedPatientGUID { get; }
        Guid? LinkedDoctorGUID { get; }
        Guid? LinkedServiceDoctorGUID { get; }
        Guid? LinkedVaccinatorGUID { get; }
        bool? IsGivenHere { get; }
        DateTime? DateOfImmunisation { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
    }
}

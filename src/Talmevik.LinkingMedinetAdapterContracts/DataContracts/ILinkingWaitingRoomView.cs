/*
 * Get-only row of a waiting-room listing keyed by ServiceGuid, combining appointment and
 * consultation times, amounts owed, patient name, birth date and file numbers, doctor and schedule
 * names, and optional Medinet doctor and patient GUIDs.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingWaitingRoomView
    {
        Guid ServiceGuid { get; }
        int? Flag { get; }
        DateTime? ApptTime { get; }
        DateTime? ConsultStart { get; }
        DateTime? ConsultEnd { get; }
        decimal? OwedTotal { get; }
        DateTime? PrevousConsultDate { get; }
        string Reason { get; }
        string Surname { get; }
        string Firstname { get; }
        DateTime? DOB { get; }
        string FileNum { get; }
        string MinorFileNum { get; }
        string Warning { get; }
        int? InvoiceNum { get; }
        /// <summary>
        /// UR_NO, PatientType and SortOrder are non-nullable, so every implementer must always
        /// yield a value for them, unlike the nullable members around them.
        /// </summary>
        int UR_NO { get; }
        string DoctorName { get; }
        string ScheduleName { get; }
        DateTime? TimeArrived { get; }
        decimal? Owed { get; }
        string WRUser { get; }
        string ApptTable { get; }
        int PatientType { get; }
        int SortOrder { get; }
        bool MedicalRemoved { get; }
        string BusinessName { get; }
        Guid? MedinetDoctorGUID { get; }
        Guid? MedinetPatientGUID { get; }
    }
}

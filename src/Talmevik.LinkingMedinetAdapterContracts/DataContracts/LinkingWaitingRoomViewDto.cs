/*
 * Mutable implementation of ILinkingWaitingRoomView in which each interface member is matched by
 * an auto-property with a public setter, so the object can be filled field by field and then
 * handed out through the read-only interface.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public class LinkingWaitingRoomViewDto : ILinkingWaitingRoomView
    {
        public Guid ServiceGuid { get; set; }
        public int? Flag { get; set; }
        public DateTime? ApptTime { get; set; }
        public DateTime? ConsultStart { get; set; }
        public DateTime? ConsultEnd { get; set; }
        public decimal? OwedTotal { get; set; }
        public DateTime? PrevousConsultDate { get; set; }
        public string Reason { get; set; }
        public string Surname { get; set; }
        public string Firstname { get; set; }
        public DateTime? DOB { get; set; }
        public string FileNum { get; set; }
        public string MinorFileNum { get; set; }
        public string Warning { get; set; }
        public int? InvoiceNum { get; set; }
        /// <summary>
        /// UR_NO is a non-nullable int, so it reads 0 when never assigned, and a stored 0 cannot be
        /// told apart from an unset value.
        /// </summary>
        public int UR_NO { get; set; }
        public string DoctorName { get; set; }
        public string ScheduleName { get; set; }
        public DateTime? TimeArrived { get; set; }
        public decimal? Owed { get; set; }
        public string WRUser { get; set; }
        public string ApptTable { get; set; }
        /// <summary>
        /// PatientType and SortOrder likewise read 0, and MedicalRemoved reads false, when left
        /// unassigned.
        /// </summary>
        public int PatientType { get; set; }
        public int SortOrder { get; set; }
        public bool MedicalRemoved { get; set; }
        public string BusinessName { get; set; }
        public Guid? MedinetDoctorGUID { get; set; }
        public Guid? MedinetPatientGUID { get; set; }
    }
}

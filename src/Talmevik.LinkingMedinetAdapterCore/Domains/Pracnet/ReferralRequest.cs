/*
 * Holds one referral for a patient, with its period and first visit date, and can name a
 * ReferringRequestingProvider through ReferringProviderGUID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("ReferralRequests")]
    public class ReferralRequest
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public string ReferralPeriod { get; set; }

        public bool IsDefault { get; set; }

        public DateTime? FirstVisitDate { get; set; }

        public bool IsGP { get; set; }

        /// <summary>
        /// This link is required, so a referral cannot exist without its patient, and EF's default
        /// cascade deletes it along with that patient.
        /// </summary>
        public Guid PatientGUID { get; set; }

        [ForeignKey("PatientGUID")]
        public virtual Patient Patient { get; set; }

        public Guid? ReferringProviderGUID { get; set; }

        [ForeignKey("ReferringProviderGUID")]
        public virtual ReferringRequestingProvider ReferringRequestingProvider { get; set; }

        /// <summary>
        /// DeletedDate and DeletedGuid are this table's own columns and have nothing to do with the
        /// shared Contacts columns of similar names.
        /// </summary>
        public DateTime? DeletedDate { get; set; }

        public Guid? DeletedGuid { get; set; }

        public Guid? MedinetRefRequestGuid { get; set; }
    }
}

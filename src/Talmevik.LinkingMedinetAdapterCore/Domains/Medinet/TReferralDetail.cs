/*
 * Entity for TReferralDetails keyed by an application-assigned ReferGUID, linking a TPatient and a
 * TRefDoc through nullable foreign keys with virtual navigations, plus referral period, first
 * visit, flags and deletion fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TReferralDetails")]
    public class TReferralDetail
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid ReferGUID { get; set; }

        public string ReferralPeriod { get; set; }

        /// <summary>
        /// DefaultUse and IsGP are nullable here while ILinkingReferalRequest exposes them as plain
        /// bool, so mapping between the two must choose a value for null.
        /// </summary>
        public bool? DefaultUse { get; set; }

        public DateTime? FirstVisit { get; set; }

        public bool? IsGP { get; set; }

        public Guid? PatientGUID { get; set; }

        [ForeignKey("PatientGUID")]
        public virtual TPatient TPatient { get; set; }

        public Guid? ReferDocGUID { get; set; }

        [ForeignKey("ReferDocGUID")]
        public virtual TRefDoc TRefDoc { get; set; }

        public DateTime? DeletedDate { get; set; }

        public Guid? DeletedGuid { get; set; }

        public Guid? PracnetRefRequestGuid { get; set; }
    }
}

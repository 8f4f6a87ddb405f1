/*
 * Adds staff and prescriber fields to Contact, stored in the shared Contacts table, with an
 * optional default LetterHead reached through DefaultLetterHeadGUID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    public class Employee : Contact
    {
        public Guid? DefaultLetterHeadGUID { get; set; }

        [ForeignKey("DefaultLetterHeadGUID")]
        public virtual LetterHead LetterHead { get; set; }

        /// <summary>
        /// Several properties here name their columns explicitly: DeletedGUID, DeletedDate,
        /// IsEPrescribingEnable, GroupId, EmergencyContact and ProviderTypeCode. Patient or
        /// ReferringRequestingProvider give the same names to properties of their own, so in the
        /// shared Contacts table both types read and write one column each.
        /// </summary>
        [Column("DeletedGUID")]
        public Guid? DeletedGUID { get; set; }

        [Column("DeletedDate")]
        public DateTime? DeletedDate { get; set; }

        public bool? ClinicStaff { get; set; }

        public bool IsVocationallyRegistered { get; set; }

        [Column("IsEPrescribingEnable")]
        public bool IsEPrescribingEnable { get; set; }

        public int? ListOrder { get; set; }

        public int? AuthNum { get; set; }

        public int? ScriptNum { get; set; }

        public int? SAWCNum { get; set; }

        [Column("GroupId")]
        public int? GroupId { get; set; }

        [Column("EmergencyContact")]
        public string EmergencyContact { get; set; }

        public string PrescriberNum { get; set; }

        public string Qualifications { get; set; }

        public string StateRegNum { get; set; }

        public string Specialist { get; set; }

        [Column("ProviderTypeCode")]
        public string ProviderTypeCode { get; set; }
    }
}

/*
 * Adds referral-provider fields to Contact, stored in the shared Contacts table, with an optional
 * Attention link to another row of that same table.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    public class ReferringRequestingProvider : Contact
    {
        public Guid? AttentionGUID { get; set; }

        [ForeignKey("AttentionGUID")]
        public virtual Contact Attention { get; set; }

        public bool UsePathologyStdForm { get; set; }

        /// <summary>
        /// GroupId, EmergencyContact and ProviderTypeCode name their columns, so they share
        /// Employee's columns of the same names in Contacts.
        /// </summary>
        [Column("GroupId")]
        public int? GroupId { get; set; }

        [Column("EmergencyContact")]
        public string EmergencyContact { get; set; }

        public string ProviderNum { get; set; }

        public string Speciality { get; set; }

        public string ExternalID { get; set; }

        public string eClinicId { get; set; }

        [Column("ProviderTypeCode")]
        public string ProviderTypeCode { get; set; }

        public string ServiceType { get; set; }
    }
}

/*
 * Ties a provider number to an employee and a business address, with an optional default
 * letterhead and a payee that can be any contact.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("ProviderBusinessAddresses")]
    public class ProviderBusinessAddress
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public string ProviderNum { get; set; }

        public Guid? DefaultLetterHeadGUID { get; set; }

        [ForeignKey("DefaultLetterHeadGUID")]
        public virtual LetterHead LetterHead { get; set; }

        public Guid? EmployeeGUID { get; set; }

        [ForeignKey("EmployeeGUID")]
        public virtual Employee Employee { get; set; }

        public Guid? BusinessAddressGUID { get; set; }

        [ForeignKey("BusinessAddressGUID")]
        public virtual BusinessAddress BusinessAddress { get; set; }

        public Guid? PayeeProviderGUID { get; set; }

        /// <summary>
        /// All four links are nullable, so each is optional and EF's default delete behaviour for
        /// them is ClientSetNull. Deleting a tracked principal clears the key on loaded rows here
        /// rather than deleting those rows.
        /// </summary>
        [ForeignKey("PayeeProviderGUID")]
        public virtual Contact Payee { get; set; }

        public Guid? MedinetDoctorLocationGuid { get; set; }
    }
}

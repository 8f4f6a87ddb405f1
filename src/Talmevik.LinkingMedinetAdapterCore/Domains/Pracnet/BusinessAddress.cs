/*
 * Entity for BusinessAddresses holding a branch's address, phone, email and fax under an
 * application-assigned GUID, with a nullable BusinessGUID foreign key to Business.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("BusinessAddresses")]
    public class BusinessAddress
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public Guid? BusinessGUID { get; set; }

        /// <summary>
        /// Virtual, as lazy-loading proxies require, and null whenever BusinessGUID is null.
        /// </summary>
        [ForeignKey("BusinessGUID")]
        public virtual Business Business { get; set; }

        public string BranchName { get; set; }

        public string StreetAddress { get; set; }

        public string Postcode { get; set; }

        public string Suburb { get; set; }

        public string State { get; set; }

        public string WorkPhone { get; set; }

        public string Email { get; set; }

        public string Fax { get; set; }

        public string Note { get; set; }

        public int? ApptBookColor { get; set; }

        /// <summary>
        /// IsDefault is a plain bool, so an unset value reads false, whereas
        /// TBusinessAddress.DefaultUse can also be null.
        /// </summary>
        public bool IsDefault { get; set; }

        public Guid? MedinetBusinessAddressGuid { get; set; }
    }
}

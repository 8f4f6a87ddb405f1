/*
 * Entity for the TBusinessAddress table holding a branch's street address, phone, email and fax,
 * keyed by an application-assigned GUID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TBusinessAddress")]
    public class TBusinessAddress
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public Guid? BusinessGUID { get; set; }

        /// <summary>
        /// Navigation through the nullable BusinessGUID; it is virtual so the context's
        /// lazy-loading proxy can fetch the business on first access, and it stays null when
        /// BusinessGUID is null.
        /// </summary>
        [ForeignKey("BusinessGUID")]
        public virtual TBusiness TBusiness { get; set; }

        public string Branch { get; set; }

        public string StreetAddress { get; set; }

        public string Postcode { get; set; }

        public string Suburb { get; set; }

        public string State { get; set; }

        public string WorkPhone { get; set; }

        public string Email { get; set; }

        public string FAX { get; set; }

        public string Note { get; set; }

        public int? ApptBookColor { get; set; }

        /// <summary>
        /// DefaultUse is nullable here, unlike the plain bool IsDefault on the Pracnet
        /// BusinessAddress, so copying between them must decide what null becomes.
        /// </summary>
        public bool? DefaultUse { get; set; }

        public Guid? PracnetBusinessAddressGuid { get; set; }
    }
}

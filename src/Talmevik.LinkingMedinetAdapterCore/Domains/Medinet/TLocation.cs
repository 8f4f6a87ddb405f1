/*
 * Entity for TLocations keyed by an application-assigned LocationGUID that ties a provider number
 * to a default letterhead, a TDocStaff, a business address and a payee, each through a nullable
 * foreign key with a virtual navigation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TLocations")]
    public class TLocation
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid LocationGUID { get; set; }

        public string ProviderNum { get; set; }

        public Guid? DefaultLetterHeadGUID { get; set; }

        [ForeignKey("DefaultLetterHeadGUID")]
        public virtual TLetterHead TLetterHead { get; set; }

        public Guid? DocStaffGUID { get; set; }

        [ForeignKey("DocStaffGUID")]
        public virtual TDocStaff TDocStaff { get; set; }

        public Guid? BusinessAddressGUID { get; set; }

        [ForeignKey("BusinessAddressGUID")]
        public virtual TBusinessAddress TBusinessAddress { get; set; }

        public Guid? PayeeProviderGUID { get; set; }

        /// <summary>
        /// The payee is typed as the base TContact, so the payee reference is not limited to staff
        /// rows.
        /// </summary>
        [ForeignKey("PayeeProviderGUID")]
        public virtual TContact Payee { get; set; }

        public Guid? PracnetDoctorLocationGuid { get; set; }
    }
}

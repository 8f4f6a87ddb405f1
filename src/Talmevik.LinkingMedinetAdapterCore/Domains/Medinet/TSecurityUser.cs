/*
 * Entity for TSecurityUser with an application-assigned userGUID key, login name and password
 * columns, full name, description, access type, domain user GUID and an optional link to a
 * contact.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TSecurityUser")]
    public class TSecurityUser
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid userGUID { get; set; }

        public string user_name { get; set; }

        public string user_pwd { get; set; }

        public string user_full_name { get; set; }

        public string user_description { get; set; }

        public byte AccessPatientsType { get; set; }

        public Guid? DomainUserGuid { get; set; }

        public Guid? referGUID { get; set; }

        /// <summary>
        /// The contact navigation uses referGUID as its foreign key and targets the base TContact
        /// type.
        /// </summary>
        [ForeignKey("referGUID")]
        public virtual TContact TContact { get; set; }

        public Guid? PracnetUserGuid { get; set; }
    }
}

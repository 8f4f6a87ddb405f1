/*
 * Maps a login user with an optional link to a Contact. AccessPatientsType is a non-nullable byte,
 * so a new object holds 0 until it is set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("SecurityUsers")]
    public class SecurityUser
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string FullName { get; set; }

        public string Description { get; set; }

        public byte AccessPatientsType { get; set; }

        public Guid? DomainUserGuid { get; set; }

        /// <summary>
        /// This link is nullable, so deleting a tracked contact clears it on loaded users rather
        /// than deleting them.
        /// </summary>
        public Guid? ContactGUID { get; set; }

        [ForeignKey("ContactGUID")]
        public virtual Contact Contact { get; set; }

        public Guid? MedinetUserGuid { get; set; }
    }
}

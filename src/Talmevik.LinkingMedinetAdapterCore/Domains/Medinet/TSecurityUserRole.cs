/*
 * Join entity for TSecurityUserRoles pairing nullable userGUID and roleGUID values under its own
 * application-assigned user_roleGUID key, with no navigation properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TSecurityUserRoles")]
    public class TSecurityUserRole
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid user_roleGUID { get; set; }

        public Guid? userGUID { get; set; }

        public Guid? roleGUID { get; set; }
    }
}

/*
 * Entity for TSecurityRoles holding a role name under an application-assigned roleGUID;
 * TSecurityUserRole stores that GUID without a navigation property.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TSecurityRoles")]
    public class TSecurityRole
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid roleGUID { get; set; }

        public string role_name { get; set; }
    }
}

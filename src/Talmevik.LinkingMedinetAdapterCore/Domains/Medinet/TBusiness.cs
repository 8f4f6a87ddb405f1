/*
 * Entity for TBusinesses keyed by an application-assigned BusinessGUID, with name, ACN, ABN and
 * note; TBusinessAddress rows refer to it through their BusinessGUID foreign key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TBusinesses")]
    public class TBusiness
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid BusinessGUID { get; set; }

        public string Name { get; set; }

        public string ACN { get; set; }

        public string ABN { get; set; }

        public string Note { get; set; }

        public Guid? PracnetBusinessGuid { get; set; }
    }
}

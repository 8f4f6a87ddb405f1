/*
 * Entity for the Businesses table with an application-assigned GUID key, name, ACN, ABN and note,
 * plus an optional MedinetBusinessGuid; its fields match TBusiness, which holds the reverse
 * PracnetBusinessGuid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("Businesses")]
    public class Business
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public string Name { get; set; }

        public string ACN { get; set; }

        public string ABN { get; set; }

        public string Note { get; set; }

        public Guid? MedinetBusinessGuid { get; set; }
    }
}

/*
 * Entity for CN_IMMUNISATION_CODE holding a HIC_CODE and TYPE text under an application-assigned
 * key, with an optional PracnetVaccineCodeGuid reference.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic
{
    [Table("CN_IMMUNISATION_CODE")]
    public class CN_IMMUNISATION_CODE
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid IMMUNISATIONCODEGUID { get; set; }

        public string HIC_CODE { get; set; }

        public string TYPE { get; set; }

        public Guid? PracnetVaccineCodeGuid { get; set; }
    }
}

/*
 * Maps one vaccine code and its vaccine name under a caller-set GUID, with an optional Medinet
 * vaccine code GUID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("VaccineCodes")]
    public class VaccineCode
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public string Code { get; set; }

        public string Vaccine { get; set; }

        public Guid? MedinetVaccineCodeGuid { get; set; }
    }
}

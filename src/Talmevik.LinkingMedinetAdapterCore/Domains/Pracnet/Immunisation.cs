/*
 * Records one vaccination for a patient, with optional links to two ProviderBusinessAddress rows:
 * the provider and the information provider.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("Immunisations")]
    public class Immunisation
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public string VaccineName { get; set; }

        public string VaccineBatchNumber { get; set; }

        public string ConsentProvider { get; set; }

        public string SiteCode { get; set; }

        public string Note { get; set; }

        public string VaccineCode { get; set; }

        public byte? VaccineDose { get; set; }

        public bool? IsGivenHere { get; set; }

        public DateTime? DateOfImmunisation { get; set; }

        public Guid PatientGUID { get; set; }

        /// <summary>
        /// PatientGUID is a non-nullable Guid, so every immunisation needs a patient, and EF's
        /// default cascade deletes it along with that patient.
        /// </summary>
        [ForeignKey("PatientGUID")]
        public virtual Patient Patient { get; set; }

        public Guid? ProviderGUID { get; set; }

        [ForeignKey("ProviderGUID")]
        public virtual ProviderBusinessAddress ProviderBusinessAddress { get; set; }

        public Guid? InformationProviderGUID { get; set; }

        /// <summary>
        /// Both provider links point at the same table. The ForeignKey attributes tie each
        /// navigation to its own column, which EF would not find by name, since neither column fits
        /// its naming convention.
        /// </summary>
        [ForeignKey("InformationProviderGUID")]
        public virtual ProviderBusinessAddress InformationProviderBusinessAddress { get; set; }

        public Guid? MedinetImmunisationGuid { get; set; }
    }
}

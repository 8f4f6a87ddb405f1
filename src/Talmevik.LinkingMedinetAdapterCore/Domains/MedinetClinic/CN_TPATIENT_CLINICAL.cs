/*
 * Entity for CN_TPATIENT_CLINICAL keyed by PATIENTGUID, so each patient has at most one row of
 * these clinical flags, allergy text and creation fields; the key is assigned by the application.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic
{
    [Table("CN_TPATIENT_CLINICAL")]
    public class CN_TPATIENT_CLINICAL
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid PATIENTGUID { get; set; }

        public bool? BREAST_FEEDS { get; set; }

        public bool? ELITE_SPORTSMAN { get; set; }

        public string ALLERGIES { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? CreatedGUID { get; set; }
    }
}

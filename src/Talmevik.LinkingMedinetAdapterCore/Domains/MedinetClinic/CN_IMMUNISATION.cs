/*
 * Entity for CN_IMMUNISATION holding one immunisation entry: type, batch, consent provider, site
 * code, comment, HIC_CODE, sequence, a given-here flag and a date-time, keyed by an
 * application-assigned IMMUNISATIONGUID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic
{
    [Table("CN_IMMUNISATION")]
    public class CN_IMMUNISATION
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid IMMUNISATIONGUID { get; set; }

        public string TYPE { get; set; }

        public string BATCH { get; set; }

        public string ConsentProvider { get; set; }

        public string SITE_CODE { get; set; }

        public string COMMENT { get; set; }

        public string HIC_CODE { get; set; }

        public byte? SEQUENCE { get; set; }

        public bool? GIVEN_HERE { get; set; }

        public DateTime? DATETIME { get; set; }

        /// <summary>
        /// PatientGUID, DoctorGUID and ProviderGUID are plain nullable GUIDs without navigations,
        /// and nothing in this class checks that they refer to existing rows.
        /// </summary>
        public Guid? PatientGUID { get; set; }

        public Guid? DoctorGUID { get; set; }

        public Guid? ProviderGUID { get; set; }

        public Guid? PracnetImmunisationGuid { get; set; }
    }
}

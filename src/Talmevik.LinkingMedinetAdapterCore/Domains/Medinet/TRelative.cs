/*
 * Entity for TRelative linking a patient to another contact, keyed by an application-assigned
 * GUID, with a RelativeType string and an optional PracnetPatientRelationshipGuid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TRelative")]
    public class TRelative
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public string RelativeType { get; set; }

        public Guid? PatientGUID { get; set; }

        [ForeignKey("PatientGUID")]
        public virtual TPatient Patient { get; set; }

        public Guid? RelativeGUID { get; set; }

        /// <summary>
        /// Relative is typed as the base TContact, so the related person need not be a patient.
        /// </summary>
        [ForeignKey("RelativeGUID")]
        public virtual TContact Relative { get; set; }

        public Guid? PracnetPatientRelationshipGuid { get; set; }
    }
}

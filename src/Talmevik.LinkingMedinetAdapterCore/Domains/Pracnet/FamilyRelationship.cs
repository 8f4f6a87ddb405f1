/*
 * Links a patient to another contact as a relative, with the relationship kept as free text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("FamilyRelationships")]
    public class FamilyRelationship
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public string Relationship { get; set; }

        public Guid PatientGUID { get; set; }

        public Guid RelativeGUID { get; set; }

        [ForeignKey("PatientGUID")]
        public virtual Patient Patient { get; set; }

        /// <summary>
        /// With Restrict, deleting a contact that is still someone's relative fails rather than
        /// removing those rows. The required PatientGUID link keeps EF's default cascade.
        /// </summary>
        [ForeignKey("RelativeGUID")]
        [DeleteBehavior(DeleteBehavior.Restrict)]
        public virtual Contact Relative { get; set; }

        public Guid? MedinetPatientRelationshipGuid { get; set; }
    }
}

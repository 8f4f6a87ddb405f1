/*
 * Pairs a security user with a patient by GUID alone. With no navigation properties, EF builds no
 * relationship or foreign key from these columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    [Table("SecurityUserPatients")]
    public class SecurityUserPatient
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid GUID { get; set; }

        public Guid SecurityUserGUID { get; set; }

        public Guid PatientGUID { get; set; }

        public Guid? MedinetUserPatientGuid { get; set; }
    }
}

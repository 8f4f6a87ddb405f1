/*
 * Entity for TDoctorPatient pairing a nullable UserGuid with a nullable PatientGuid under an
 * application-assigned Guid key; it declares no navigation properties, so related users and
 * patients must be queried by those GUIDs.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TDoctorPatient")]
    public class TDoctorPatient
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public System.Guid Guid { get; set; }

        public System.Guid? UserGuid { get; set; }

        public System.Guid? PatientGuid { get; set; }

        public System.Guid? PracnetUserPatientGuid { get; set; }
    }
}

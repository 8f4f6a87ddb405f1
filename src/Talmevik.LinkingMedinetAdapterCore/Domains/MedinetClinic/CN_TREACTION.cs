/*
 * Entity for CN_TREACTION recording an ITEM and TYPE against a nullable PatientGUID, keyed by an
 * application-assigned REACTIONGUID, with creation and deletion date and GUID pairs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic
{
    [Table("CN_TREACTION")]
    public class CN_TREACTION
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid REACTIONGUID { get; set; }

        public string ITEM { get; set; }

        public string TYPE { get; set; }

        public Guid? PatientGUID { get; set; }

        public DateTime? DeletedDate { get; set; }

        public Guid? DeletedGUID { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? CreatedGUID { get; set; }
    }
}

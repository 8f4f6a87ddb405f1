/*
 * Entity for the CN_FILE table describing a patient document by title, type, file name, document
 * and entry dates, and source, keyed by an application-assigned FILESGUID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic
{
    [Table("CN_FILE")]
    public class CN_FILE
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid FILESGUID { get; set; }

        /// <summary>
        /// PatientGUID has no navigation property here, so loading the patient needs a separate
        /// query.
        /// </summary>
        public Guid? PatientGUID { get; set; }

        public string PatientName { get; set; }

        public string DocTitle { get; set; }

        public string DocType { get; set; }

        public string FileName { get; set; }

        public DateTime? DocDate { get; set; }

        public DateTime? DateEntered { get; set; }

        public int? DocSource { get; set; }

        public DateTime? CreatedDate { get; set; }

        public Guid? CreatedGUID { get; set; }
    }
}

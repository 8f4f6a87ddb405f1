/*
 * Entity for the Clinic table, storing parameter and value pairs keyed by the Parameter string, so
 * each parameter name can appear only once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("Clinic")]
    public class MedinetClinic
    {
        [Key]
        public string Parameter { get; set; }

        public string Value { get; set; }

        public string Comment { get; set; }
    }
}

/*
 * Entity for TLetterHeads keyed by an application-assigned LetterHeadGUID, holding three left and
 * four right text lines, each paired with a byte-array style column, plus a name, note and
 * optional PracnetLetterHeadGuid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    [Table("TLetterHeads")]
    public class TLetterHead
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid LetterHeadGUID { get; set; }

        public string Name { get; set; }

        public string Left1 { get; set; }

        /// <summary>
        /// Each Style array is kept as raw bytes; this class neither reads nor checks their
        /// content, and any of them may be null.
        /// </summary>
        public byte[] Left1Style { get; set; }

        public string Left2 { get; set; }

        public byte[] Left2Style { get; set; }

        public string Left3 { get; set; }

        public byte[] Left3Style { get; set; }

        public string Right1 { get; set; }

        public byte[] Right1Style { get; set; }

        public string Right2 { get; set; }

        public byte[] Right2Style { get; set; }

        public string Right3 { get; set; }

        public byte[] Right3Style { get; set; }

        public string Right4 { get; set; }

        public byte[] Right4Style { get; set; }

        public string Note { get; set; }

        public Guid? PracnetLetterHeadGuid { get; set; }
    }
}

/*
 * Staff variant of TContact that adds a default letterhead link, registration and prescribing
 * flags, list order, numeric counters and prescriber details; it declares no key of its own and
 * uses the inherited ContactGUID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    public class TDocStaff : TContact
    {
        public Guid? DefaultLetterHeadGUID { get; set; }

        /// <summary>
        /// Virtual navigation through DefaultLetterHeadGUID, loaded on first access under the
        /// lazy-loading proxies, and null when that GUID is null.
        /// </summary>
        [ForeignKey("DefaultLetterHeadGUID")]
        public virtual TLetterHead TLetterHead { get; set; }

        public bool? ClinicStaff { get; set; }

        public bool? VocationalReg { get; set; }

        public bool? EnableEPrescribing { get; set; }

        public int? ListOrder { get; set; }

        public int? AuthNo { get; set; }

        public int? ScriptNo { get; set; }

        public int? SAWCNo { get; set; }

        public byte? StaffType { get; set; }

        public string PrescriberNum { get; set; }

        public string Qualifications { get; set; }

        public string StateRegNo { get; set; }
    }
}

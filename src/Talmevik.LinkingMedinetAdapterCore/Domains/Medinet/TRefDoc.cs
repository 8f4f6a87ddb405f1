/*
 * Referral doctor variant of TContact adding an optional attention contact, a standard-form flag,
 * provider number, identifiers and service type; TReferralDetail reaches it through ReferDocGUID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    public class TRefDoc : TContact
    {
        public Guid? AttentionGUID { get; set; }

        [ForeignKey("AttentionGUID")]
        public virtual TContact TAttention { get; set; }

        public bool? STD_FORM { get; set; }

        public string ProviderNum { get; set; }

        public string eClinicID { get; set; }

        public string ReferralNetID { get; set; }

        public string ServiceType { get; set; }
    }
}

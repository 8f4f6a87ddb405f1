/*
 * Referral doctor shape that extends ILinkingContact with provider number, form preferences,
 * specialty, messaging and external identifiers and an optional attention link; every member
 * declared here is get-only.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingReferralDoctor : ILinkingContact
    {
        string ProviderNum { get; }
        bool UsePathologyStdForm { get; }
        bool UseCytologyStdForm { get; }
        string Speciality { get; }
        byte? ContactType { get; }
        string RefDocMessagingID { get; }
        string HealthLinkId { get; }
        string HPINumber { get; }
        int? GroupId { get; }
        string ProviderTypeCode { get; }
        string ServiceType { get; }
        string RefDocExternalID { get; }
        Guid? LinkedAttentionGUID { get; }
    }
}

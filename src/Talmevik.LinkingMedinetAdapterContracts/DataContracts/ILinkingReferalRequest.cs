/*
 * Read-only shape of a referral request keyed by RefRequestGUID, carrying nullable Linked*GUID
 * references to related records and nullable audit dates.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingReferalRequest
    {
        Guid RefRequestGUID { get; }
        string LinkCode { get; }
        /// <summary>
        /// This is the only settable member, so a consumer can record the linked request GUID on an
        /// instance it has already read; being nullable, it can stay unset.
        /// </summary>
        Guid? LinkedRefRequestGUID { get; set; }
        DateTime? ReferralDate { get; }
        string ReferralPeriod { get; }
        bool DefaultUse { get; }
        DateTime? FirstVisit { get; }
        bool IsGP { get; }
        Guid? LinkedPatientGUID { get; }
        Guid? LinkedReferDocGUID { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? UpdatedDate { get; }
        DateTime? DeletedDate { get; }
    }
}

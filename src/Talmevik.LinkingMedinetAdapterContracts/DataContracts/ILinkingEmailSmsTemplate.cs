/*
 * A get-only view of a message template for linking: SMS, HTML and default flags, subject, body,
 * email subject, group, template text, note, link code, audit GUIDs and dates.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingEmailSmsTemplate
    {
        string LinkCode { get; }
        /// <summary>
        /// This is the only member with a setter, so it is the one value an implementation can
        /// write back onto the caller's object.
        /// </summary>
        Guid? LinkedEmailSmsTemplateGuid { get; set; }
        Guid GUID { get; }
        bool IsSMS { get; }
        bool IsHTML { get; }
        bool IsDefault { get; }
        string Subject { get; }
        string Body { get; }
        string Note { get; }
        string EmailSubject { get; }
        string MessageTemplateGroup { get; }
        string Template { get; }
        Guid? LinkedCreatedGUID { get; }
        Guid? LinkedDeletedGUID { get; }
        Guid? LinkedUpdatedGUID { get; }
        DateTime? RecordCreatedDate { get; }
        DateTime? DeletedDate { get; }
        DateTime? UpdatedDate { get; }
    }
}

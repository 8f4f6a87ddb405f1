/*
 * Extends ILinkingContact with provider numbers, qualifications, registration and prescribing
 * flags, counters, contact type and a default letter head reference. It inherits the person fields
 * and link slot unchanged.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingDoctorStaff : ILinkingContact
    {
        string PrescriberNum { get; }
        string Qualifications { get; }
        string StateRegNum { get; }
        string Specialist { get; }
        string HPIINumber { get; }
        string ProviderTypeCode { get; }
        string DefaultItem { get; }
        int? ListOrder { get; }
        int? AuthNum { get; }
        int? ScriptNum { get; }
        int? SAWCNum { get; }
        int? GroupId { get; }
        bool IsVocationallyRegistered { get; }
        bool IsEPrescribingEnable { get; }
        /// <summary>
        /// A nullable byte, so the value is unset or in the range 0 to 255.
        /// </summary>
        byte? ContactType { get; }
        /// <summary>
        /// The same nullable letter head reference also appears on ILinkingDoctorLocation.
        /// </summary>
        Guid? LinkedDefaultLetterHeadGUID { get; }
        bool? EmpInternalProvider { get; }
    }
}

/*
 * Extends ILinkingContact with patient data: identifiers such as Medicare, veteran, pension,
 * safety net, IHI and health fund numbers, each with its dates and colours. It also holds
 * emergency, next-of-kin and payer references, bank details, consent and registration flags, a
 * type byte and life card and portal IDs. It inherits the person fields and the LinkedContactGUID
 * slot.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterContracts.DataContracts
{
    public interface ILinkingPatient : ILinkingContact
    {
        byte? ATSI { get; }
        string BankAccountName { get; }
        string BankAccountNum { get; }
        string BSBCode { get; }
        string CommunityCode { get; }
        string CountryOfBirth { get; }
        string CultureBackground { get; }
        DateTime? DATE_HCC { get; }
        DateTime? DateDeceased { get; }
        DateTime? IHIAssignedDate { get; }
        DateTime? IHIUnresolvedDate { get; }
        DateTime? STATEMENT_HOLD { get; }
        DateTime? MedicareExpiry { get; }
        DateTime? PensionExpire { get; }
        DateTime? SafetyNetExpire { get; }
        DateTime? HealthFundJoinDate { get; }
        /// <summary>
        /// The emergency contact appears twice: as its own GUID and as a linked GUID. Both are
        /// nullable and independent.
        /// </summary>
        Guid? EmergencyGUID { get; }
        Guid? LinkedEmergencyGUID { get; }
        Guid? LinkedNextOfKinGUID { get; }
        Guid? LinkedPayerGUID { get; }
        string EmergencyNote { get; }
        string NextOfKinNote { get; }
        string WarningMessage { get; }
        string EmergencyRelationship { get; }
        string NextOfKinRelationship { get; }
        string EntitlementId { get; }
        string FileNum { get; }
        string MinorFileNum { get; }
        string IHINumberStatus { get; }
        string IHIRecordStatus { get; }
        string PREFERRED_DOCTOR { get; }
        string SALUTATION { get; }
        string MedicareNum { get; }
        string VeteranNum { get; }
        string VeteranCardColour { get; }
        string PensionCode { get; }
        string PensionColour { get; }
        string SafetyNetNo { get; }
        string SafetyNetColour { get; }
        string IHINumber { get; }
        /// <summary>
        /// These three are plain bools that are always set. The flags that follow are nullable and
        /// have an unset third state.
        /// </summary>
        bool HasConcessionCard { get; }
        bool IsAddressSent { get; }
        bool IsEmergencyEqualsNOK { get; }
        bool? HasEFTRegistered { get; }
        bool? IsCTGCopaymentRegistered { get; }
        bool? IsEPrescribingEnable { get; }
        bool? IsEPrescribingMsgShown { get; }
        bool? InterpreterRequired { get; }
        byte? MaritalStatusId { get; }
        string ORIGIN_CODE { get; }
        /// <summary>
        /// Both pharmacy codes are nullable doubles rather than strings.
        /// </summary>
        double? PHARM_CODE_1 { get; }
        double? PHARM_CODE_2 { get; }
        string RESEARCH { get; }
        /// <summary>
        /// A non-nullable byte, so every patient carries a type from 0 to 255.
        /// </summary>
        byte Type { get; }
        short? MedicareOrder { get; }
        string FundBrandId { get; }
        string HealthFundName { get; }
        string HealthFundNum { get; }
        string HealthFundRef { get; }
        string HealthFundLevel { get; }
        string AliasFirstName { get; }
        string AliasSurname { get; }
        /// <summary>
        /// The account type comes in two forms, a Pracnet GUID and a Medinet int. Either may be
        /// null independently, so code that moves a patient across must convert between them.
        /// </summary>
        Guid? PracnetAccountTypeValue { get; }
        int? MedinetAccountTypeValue { get; }
        string LifeCardNum { get; }
        int? PatientPortalID { get; }
    }
}

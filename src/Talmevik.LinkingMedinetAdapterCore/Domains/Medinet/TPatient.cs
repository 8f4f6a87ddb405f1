/*
 * Patient variant of TContact that adds status flags, demographic codes, Medicare, pension and
 * veteran data, health fund details, file numbers, identifier fields and alias names. It uses the
 * inherited ContactGUID as its key and the address and deletion fields from TContact, and
 * TReferralDetail and TRelative point to it through their PatientGUID foreign keys.
 */
using System;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Medinet
{
    public class TPatient : TContact
    {
        /// <summary>
        /// Every bool in this class is nullable, so each flag has three states and readers must
        /// handle null apart from false.
        /// </summary>
        public bool? MedicarePlus { get; set; }

        public bool? SendAddressInd { get; set; }

        public bool? SameAsEmergencyContact { get; set; }

        public bool? EFT { get; set; }

        public bool? InterpreterRequired { get; set; }

        public bool? RegisteredForCTGCopayment { get; set; }

        public bool? DisableePrescribing { get; set; }

        public bool? ShowMessageEPrescription { get; set; }

        public byte? ATSI { get; set; }

        public byte? MaritalStatusID { get; set; }

        public int? PatientPortalID { get; set; }

        public int? AccountTypeID { get; set; }

        /// <summary>
        /// The trailing underscore in Medicare_Order and Medicare_ is part of the property name,
        /// and by EF Core convention of the column name too, so renaming either changes the
        /// mapping.
        /// </summary>
        public short? Medicare_Order { get; set; }

        /// <summary>
        /// PHARM_CODE_1 and PHARM_CODE_2 are nullable doubles, so whatever they hold is a
        /// floating-point number rather than text.
        /// </summary>
        public double? PHARM_CODE_1 { get; set; }

        public double? PHARM_CODE_2 { get; set; }

        /// <summary>
        /// All dates here are nullable and read as null when not recorded.
        /// </summary>
        public DateTime? DATE_HCC { get; set; }

        public DateTime? DateDeceased { get; set; }

        public DateTime? STATEMENT_HOLD { get; set; }

        public DateTime? Medicare_Expiry { get; set; }

        public DateTime? PensionExpire { get; set; }

        public string EmergencyRelationship { get; set; }

        public string NextOfKinRelationship { get; set; }

        public string NextOfKinContact { get; set; }

        public string CountryOfBirth { get; set; }

        public string CultureBackground { get; set; }

        public string LifeCardNum { get; set; }

        public string FileNum { get; set; }

        public string IHINumber { get; set; }

        public string IHINumberStatus { get; set; }

        public string IHIRecordStatus { get; set; }

        public string MinorFileNum { get; set; }

        public string ORIGIN_CODE { get; set; }

        public string PREFERRED_DOCTOR { get; set; }

        public string RESEARCH { get; set; }

        public string SALUTATION { get; set; }

        public string Message { get; set; }

        public string Medicare_ { get; set; }

        public string VeteranNum { get; set; }

        public string VeteranCardColour { get; set; }

        public string PensionCode { get; set; }

        public string PensionColour { get; set; }

        public string SafetyNetNo { get; set; }

        public string FundBrandId { get; set; }

        public string HealthFundNum { get; set; }

        public string HealthFundRef { get; set; }

        public string AliasFirstName { get; set; }

        public string AliasSurName { get; set; }
    }
}

/*
 * Adds Medicare, veteran, pension, fund, next-of-kin and emergency fields to Contact. Rows share
 * the Contacts table with the other Contact types. FamilyRelationship, Immunisation and
 * ReferralRequest each point here through a required PatientGUID.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet
{
    public class Patient : Contact
    {
        /// <summary>
        /// LinkingConstants.GetMedinetAccountType turns this into a Medinet account type ID, and
        /// GetPracnetAccountType turns one back. A null or unlisted GUID gives null.
        /// </summary>
        public Guid? AccountTypeGUID { get; set; }

        /// <summary>
        /// Employee names the same columns for its DeletedGUID, DeletedDate and
        /// IsEPrescribingEnable, so both types read and write one shared column each in Contacts.
        /// </summary>
        [Column("DeletedGUID")]
        public Guid? DeletedGUID { get; set; }

        [Column("DeletedDate")]
        public DateTime? DeletedDate { get; set; }

        public DateTime? DATE_HCC { get; set; }

        public DateTime? DateDeceased { get; set; }

        public DateTime? STATEMENT_HOLD { get; set; }

        public DateTime? MedicareExpiryDate { get; set; }

        public DateTime? PensionExpireDate { get; set; }

        public DateTime? VeteranExpiryDate { get; set; }

        public bool HasConcessionCard { get; set; }

        public bool IsAddressSent { get; set; }

        public bool? HasEFTRegistered { get; set; }

        public bool? InterpreterRequired { get; set; }

        public bool? IsCTGCopaymentRegistered { get; set; }

        /// <summary>
        /// Employee maps this column as a non-nullable bool, while here it is nullable. A patient
        /// row may therefore hold no value, while employee rows saved through EF always carry one.
        /// </summary>
        [Column("IsEPrescribingEnable")]
        public bool? IsEPrescribingEnable { get; set; }

        public bool? IsEPrescribingMsgShown { get; set; }

        public bool? IsEmergencyEqualsNOK { get; set; }

        public byte? ATSI { get; set; }

        public byte? MaritalStatusId { get; set; }

        public int? PatientPortalID { get; set; }

        public double? PHARM_CODE_1 { get; set; }

        public double? PHARM_CODE_2 { get; set; }

        public string MedicareRefNum { get; set; }

        public string EmergencyNote { get; set; }

        public string EmergencyRelationship { get; set; }

        public string NextOfKinRelationship { get; set; }

        public string NextOfKinNote { get; set; }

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

        public string WarningMessage { get; set; }

        public string MedicareNum { get; set; }

        public string VeteranNum { get; set; }

        public string VeteranCardColour { get; set; }

        public string PensionCode { get; set; }

        public string PensionColour { get; set; }

        public string SafetyNetNo { get; set; }

        public string FundId { get; set; }

        public string FundNumber { get; set; }

        public string FundRef { get; set; }

        public string AliasFirstName { get; set; }

        public string AliasSurname { get; set; }
    }
}

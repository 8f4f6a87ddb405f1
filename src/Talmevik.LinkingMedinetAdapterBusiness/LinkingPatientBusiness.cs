/*
 * Keeps one patient's details in step between two practice databases, Pracnet and Medinet.
 * LinkPatientInfo loads the matching patient entity from each of the two static contexts in
 * DatabaseConnectionManagement. It passes each pair of fields through MixValue with the
 * replaceByPracnet flag, writes the single result into both entities and cross-links their GUIDs.
 * Both contexts are saved only in batches, counted by a static counter. UpdatePatientInfo packs a
 * linking patient into a fixed array of stored procedure parameters, runs the update procedure on
 * the database opposite the one IsWorkingWithPracnet names, and writes the GUID the procedure
 * returns back onto the source row. CheckLinkPatientExist also looks up its GUID on the side
 * opposite that flag.
 */
using System;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using System.Linq.Expressions;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterUtils;
using System.Data.SqlClient;
using System.Data;
using Talmevik.LinkingMedinetAdapterCore;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// Implements the linking patient contract without any instance fields. All state that lasts
    /// across calls lives in the static nCount and in the static contexts and database helpers of
    /// DatabaseConnectionManagement. Two instances of this class therefore share the same pending
    /// changes and the same batch count.
    /// </summary>
    public class LinkingPatientBusiness : Talmevik.LinkingMedinetAdapterContracts.BusinessContracts.ILinkingPatientBusiness
    {
        /// <summary>
        /// Format string run against the Pracnet database after a Medinet patient was created or
        /// updated: {0} receives the GUID returned by the procedure and {1} the patient's own
        /// ContactGUID. Both are placed inside quotes as literals, so they are filled only with
        /// Guid values formatted by string.Format.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = "UPDATE [Contacts] SET [MedinetContactGuid]='{0}' WHERE GUID='{1}'";
        /// <summary>
        /// Medinet counterpart of the query above: it stamps the Pracnet GUID returned by
        /// sp_UpdatePracnetPatient onto the TContacts row whose ContactGUID is the patient being
        /// pushed. Column names differ from the Pracnet query (PracnetContactGuid, ContactGUID), so
        /// the two strings are not interchangeable.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = "UPDATE [TContacts] SET [PracnetContactGuid]='{0}' WHERE ContactGUID='{1}'";

        #region Public methods

        /// <summary>
        /// Counts successful LinkPatientInfo calls since the last save. It starts at 0 and goes up
        /// by one per call until it exceeds 1000. Calls 1 to 1001 raise it to 1001, and call 1002
        /// sees 1001 &gt; 1000, saves both contexts and resets it to 0. So a save happens once
        /// every 1002 successful links, and anything linked after the last save stays pending in
        /// the contexts.
        /// </summary>
        public static int nCount = 0;
        /// <summary>
        /// Mix Patient Infomaiton
        /// </summary>
        /// <param name="pracnetObj"></param>
        /// <param name="medinetObj"></param>
        /// <param name="replaceByPracnet">If true Meidnet will be updated by Pranet</param>
        /// <returns>Return True if it samed. Return False if it Failed.</returns>
        /// <remarks>Just Support Patient Contact Link only</remarks>
        public bool LinkPatientInfo(ILinkingPatient pracnetObj, ILinkingPatient medinetObj, bool replaceByPracnet)
        {            
            // A null on either side returns false before any database access, and the counter is
            // not touched.
            if (pracnetObj == null || medinetObj == null)
            {
                return false;
            }

            try
            {
                // OfType keeps only Patient rows, so a non-patient contact with the same GUID
                // counts as not found. SingleOrDefault yields null for no match and throws if two
                // patients share the GUID. That exception reaches the caller through the catch
                // below.
                var pracnetPatient = DatabaseConnectionManagement.PracnetContext.Contacts
                                                        .OfType<Patient>()
                                                        .SingleOrDefault(d => d.GUID == pracnetObj.ContactGUID);
                // Both lookups happen before any field is written, so a false return here or below
                // leaves both entities unmodified and nCount unchanged.
                if (pracnetPatient == null)
                {
                    return false;
                }

                // The Medinet side is matched on ContactGUID of the TPatient subtype, using the
                // GUID carried by medinetObj, not the one carried by pracnetObj.
                var medinetPatient = DatabaseConnectionManagement.MedinetContext.TContacts
                                                        .OfType<TPatient>()
                                                        .SingleOrDefault(d => d.ContactGUID == medinetObj.ContactGUID);
                if (medinetPatient == null)
                {
                    return false;
                }

                #region Contact

                

                // Every field follows the same three steps: pass the Pracnet value, the Medinet
                // value and the flag to MixValue, then write the one result into both entities, so
                // after this line both sides hold the same value. The Pracnet field
                // HasConcessionCard pairs with the Medinet field MedicarePlus. The cast is to
                // non-nullable bool, so a null result would fail the unboxing and throw.
                var HasConcessionCard = DatabaseConnectionManagement.MixValue(pracnetPatient.HasConcessionCard, medinetPatient.MedicarePlus, replaceByPracnet);
                pracnetPatient.HasConcessionCard = (bool)HasConcessionCard;
                medinetPatient.MedicarePlus = (bool)HasConcessionCard;


                // Nullable casts such as bool? here accept a null result, so a field can end up
                // null on both sides when the mix yields null.
                var HasEFTRegistered = DatabaseConnectionManagement.MixValue(pracnetPatient.HasEFTRegistered, medinetPatient.EFT, replaceByPracnet);
                pracnetPatient.HasEFTRegistered = (bool?)HasEFTRegistered;
                medinetPatient.EFT = (bool?)HasEFTRegistered;

                // String fields are assigned straight from the mixed result without a cast.
                var ABN = DatabaseConnectionManagement.MixValue(pracnetPatient.ABN, medinetPatient.ABN, replaceByPracnet);
                pracnetPatient.ABN = ABN;
                medinetPatient.ABN = ABN;

                var ACN = DatabaseConnectionManagement.MixValue(pracnetPatient.ACN, medinetPatient.ACN, replaceByPracnet);
                pracnetPatient.ACN = ACN;
                medinetPatient.ACN = ACN;

                var Address1 = DatabaseConnectionManagement.MixValue(pracnetPatient.Address1, medinetPatient.Address1, replaceByPracnet);
                pracnetPatient.Address1 = Address1;
                medinetPatient.Address1 = Address1;

                var Address2 = DatabaseConnectionManagement.MixValue(pracnetPatient.Address2, medinetPatient.Address2, replaceByPracnet);
                pracnetPatient.Address2 = Address2;
                medinetPatient.Address2 = Address2;

                // The pairing is by argument position, not by name: Pracnet DOB matches Medinet
                // Dob, and the result is cast to DateTime? for both.
                var DateOfBirth = DatabaseConnectionManagement.MixValue(pracnetPatient.DOB, medinetPatient.Dob, replaceByPracnet);
                pracnetPatient.DOB = (DateTime?)DateOfBirth;
                medinetPatient.Dob = (DateTime?)DateOfBirth;

                var DOBAccuracyCode = DatabaseConnectionManagement.MixValue(pracnetPatient.DOBAccuracyCode, medinetPatient.DobAccuracyCode, replaceByPracnet);
                pracnetPatient.DOBAccuracyCode = DOBAccuracyCode;
                medinetPatient.DobAccuracyCode = DOBAccuracyCode;

                var Email = DatabaseConnectionManagement.MixValue(pracnetPatient.Email, medinetPatient.Email, replaceByPracnet);
                pracnetPatient.Email = Email;
                medinetPatient.Email = Email;

                // Pracnet EmergencyNote is paired with Medinet EmergencyContact. A rename on
                // either entity has to keep this pairing or the wrong fields will be merged.
                var EmergencyContact = DatabaseConnectionManagement.MixValue(pracnetPatient.EmergencyNote, medinetPatient.EmergencyContact, replaceByPracnet);
                pracnetPatient.EmergencyNote = EmergencyContact;
                medinetPatient.EmergencyContact = EmergencyContact;

                var EmergencyRelationship = DatabaseConnectionManagement.MixValue(pracnetPatient.EmergencyRelationship, medinetPatient.EmergencyRelationship, replaceByPracnet);
                pracnetPatient.EmergencyRelationship = EmergencyRelationship;
                medinetPatient.EmergencyRelationship = EmergencyRelationship;

                // Relationship and contact text for next of kin are mixed as two separate fields,
                // so each can come from a different side if MixValue decides so.
                var NextOfKinRelationship = DatabaseConnectionManagement.MixValue(pracnetPatient.NextOfKinRelationship, medinetPatient.NextOfKinRelationship, replaceByPracnet);
                pracnetPatient.NextOfKinRelationship = NextOfKinRelationship;
                medinetPatient.NextOfKinRelationship = NextOfKinRelationship;


                // Pracnet NextOfKinNote pairs with Medinet NextOfKinContact, in the same way the
                // emergency fields above are paired.
                var NextOfKinContact = DatabaseConnectionManagement.MixValue(pracnetPatient.NextOfKinNote, medinetPatient.NextOfKinContact, replaceByPracnet);
                pracnetPatient.NextOfKinNote = NextOfKinContact;
                medinetPatient.NextOfKinContact = NextOfKinContact;

                //Get the value of IsEmergencyEqualsNOK
                var IsEmergencyEqualsNOK = DatabaseConnectionManagement.MixValue(pracnetPatient.IsEmergencyEqualsNOK, medinetPatient.SameAsEmergencyContact, replaceByPracnet);
                pracnetPatient.IsEmergencyEqualsNOK = (bool?)IsEmergencyEqualsNOK;
                medinetPatient.SameAsEmergencyContact = (bool?)IsEmergencyEqualsNOK;

                // Pracnet Fax pairs with Medinet FAX; only the capitalisation differs.
                var Fax = DatabaseConnectionManagement.MixValue(pracnetPatient.Fax, medinetPatient.FAX, replaceByPracnet);
                pracnetPatient.Fax = Fax;
                medinetPatient.FAX = Fax;


                var FirstName = DatabaseConnectionManagement.MixValue(pracnetPatient.FirstName, medinetPatient.FirstName, replaceByPracnet);
                pracnetPatient.FirstName = FirstName;
                medinetPatient.FirstName = FirstName;

                var Gender = DatabaseConnectionManagement.MixValue(pracnetPatient.Gender, medinetPatient.Gender, replaceByPracnet);
                pracnetPatient.Gender = Gender;
                medinetPatient.Gender = Gender;

                var HomePhone = DatabaseConnectionManagement.MixValue(pracnetPatient.HomePhone, medinetPatient.HomePhone, replaceByPracnet);
                pracnetPatient.HomePhone = HomePhone;
                medinetPatient.HomePhone = HomePhone;


                // Pracnet IsAboriginal pairs with Medinet Aboriginal as bool?. The byte ATSI
                // further down is mixed separately, so the two are not derived from each other.
                var Aboriginal = DatabaseConnectionManagement.MixValue(pracnetPatient.IsAboriginal, medinetPatient.Aboriginal, replaceByPracnet);
                pracnetPatient.IsAboriginal = (bool?)Aboriginal;
                medinetPatient.Aboriginal = (bool?)Aboriginal;


                // The mixed MASameAddress is cast to non-nullable bool and also decides the postal
                // address branch below, so it has to be computed before that block.
                var MASameAddress = DatabaseConnectionManagement.MixValue(pracnetPatient.IsPAEqualsRA, medinetPatient.MASameAddress, replaceByPracnet);
                pracnetPatient.IsPAEqualsRA = (bool)MASameAddress;
                medinetPatient.MASameAddress = (bool)MASameAddress;

                // Pracnet IsTSI pairs with Medinet TSI; both are bool? after the cast.
                var IsTSI = DatabaseConnectionManagement.MixValue(pracnetPatient.IsTSI, medinetPatient.TSI, replaceByPracnet);
                pracnetPatient.IsTSI = (bool?)IsTSI;
                medinetPatient.TSI = (bool?)IsTSI;


                var KnownAs = DatabaseConnectionManagement.MixValue(pracnetPatient.KnownAs, medinetPatient.KnownAs, replaceByPracnet);
                pracnetPatient.KnownAs = KnownAs;
                medinetPatient.KnownAs = KnownAs;

                var MiddleName = DatabaseConnectionManagement.MixValue(pracnetPatient.MiddleName, medinetPatient.MiddleName, replaceByPracnet);
                pracnetPatient.MiddleName = MiddleName;
                medinetPatient.MiddleName = MiddleName;

                var Mobile = DatabaseConnectionManagement.MixValue(pracnetPatient.Mobile, medinetPatient.Mobile, replaceByPracnet);
                pracnetPatient.Mobile = Mobile;
                medinetPatient.Mobile = Mobile;


                var Note = DatabaseConnectionManagement.MixValue(pracnetPatient.Note, medinetPatient.Note, replaceByPracnet);
                pracnetPatient.Note = Note;
                medinetPatient.Note = Note;


                var Occupation = DatabaseConnectionManagement.MixValue(pracnetPatient.Occupation, medinetPatient.Occupation, replaceByPracnet);
                pracnetPatient.Occupation = Occupation;
                medinetPatient.Occupation = Occupation;




                // Postcode, together with Address1, Address2, State and Suburb, is reused below as
                // the postal address when MASameAddress is true. These residential mixes therefore
                // have to stay above the postal block.
                var Postcode = DatabaseConnectionManagement.MixValue(pracnetPatient.Postcode, medinetPatient.Postcode, replaceByPracnet);
                pracnetPatient.Postcode = Postcode;
                medinetPatient.Postcode = Postcode;

                var PreferredName = DatabaseConnectionManagement.MixValue(pracnetPatient.PreferredName, medinetPatient.PreferredName, replaceByPracnet);
                pracnetPatient.PreferredName = PreferredName;
                medinetPatient.PreferredName = PreferredName;

                var State = DatabaseConnectionManagement.MixValue(pracnetPatient.State, medinetPatient.State, replaceByPracnet);
                pracnetPatient.State = State;
                medinetPatient.State = State;

                var Suburb = DatabaseConnectionManagement.MixValue(pracnetPatient.Suburb, medinetPatient.Suburb, replaceByPracnet);
                pracnetPatient.Suburb = Suburb;
                medinetPatient.Suburb = Suburb;

                // Pracnet Surname pairs with Medinet SurName.
                var Surname = DatabaseConnectionManagement.MixValue(pracnetPatient.Surname, medinetPatient.SurName, replaceByPracnet);
                pracnetPatient.Surname = Surname;
                medinetPatient.SurName = Surname;


                var Title = DatabaseConnectionManagement.MixValue(pracnetPatient.Title, medinetPatient.Title, replaceByPracnet);
                pracnetPatient.Title = Title;
                medinetPatient.Title = Title;




                // WorkPhone is the last contact field mixed before the postal address handling.
                var WorkPhone = DatabaseConnectionManagement.MixValue(pracnetPatient.WorkPhone, medinetPatient.WorkPhone, replaceByPracnet);
                pracnetPatient.WorkPhone = WorkPhone;
                medinetPatient.WorkPhone = WorkPhone;


                #endregion

                //If Postal addrss is the same as resident address  ,  copy from Resident to Postal
                if ((bool)MASameAddress)
                {
                    // The postal fields on both sides are overwritten with the freshly mixed
                    // residential values. Whatever postal address either side held before is
                    // dropped without being passed to MixValue.
                    pracnetPatient.PostalAddress1 = Address1;
                    pracnetPatient.PostalAddress2 = Address2;
                    pracnetPatient.PostalPostcode = Postcode;
                    pracnetPatient.PostalState = State;
                    pracnetPatient.PostalSuburb = Suburb;

                    //mAddress is Postal ( PERSONS.MAADDRESS1 --> Addess1
                    medinetPatient.MAddress1 = Address1;
                    medinetPatient.MAddress2 = Address2;
                    medinetPatient.MPostcode = Postcode;
                    medinetPatient.MState = State;
                    medinetPatient.MSuburb = Suburb;

                }
                else
                {
                    // When the addresses are flagged as different, each postal part is mixed on
                    // its own. Pracnet PostalAddress1 pairs with Medinet MAddress1, and likewise
                    // for the other parts.
                    var PostalAddress1 = DatabaseConnectionManagement.MixValue(pracnetPatient.PostalAddress1, medinetPatient.MAddress1, replaceByPracnet);
                    var PostalAddress2 = DatabaseConnectionManagement.MixValue(pracnetPatient.PostalAddress2, medinetPatient.MAddress2, replaceByPracnet);
                    var PostalPostcode = DatabaseConnectionManagement.MixValue(pracnetPatient.PostalPostcode, medinetPatient.MPostcode, replaceByPracnet);
                    var PostalState = DatabaseConnectionManagement.MixValue(pracnetPatient.PostalState, medinetPatient.MState, replaceByPracnet);
                    var PostalSuburb = DatabaseConnectionManagement.MixValue(pracnetPatient.PostalSuburb, medinetPatient.MSuburb, replaceByPracnet);

                    // All five postal results are computed first and only then written to both
                    // sides, so no result is read back from a field this block has already
                    // changed.
                    pracnetPatient.PostalAddress1 = PostalAddress1;
                    pracnetPatient.PostalAddress2 = PostalAddress2;
                    pracnetPatient.PostalPostcode = PostalPostcode;
                    pracnetPatient.PostalState = PostalState;
                    pracnetPatient.PostalSuburb = PostalSuburb;

                    medinetPatient.MAddress1 = PostalAddress1;
                    medinetPatient.MAddress2 = PostalAddress2;
                    medinetPatient.MPostcode = PostalPostcode;
                    medinetPatient.MState = PostalState;
                    medinetPatient.MSuburb = PostalSuburb;
                }

                #region Patient

                // ATSI is stored as byte? on both sides and cast to that after mixing.
                var ATSI = DatabaseConnectionManagement.MixValue(pracnetPatient.ATSI, medinetPatient.ATSI, replaceByPracnet);
                pracnetPatient.ATSI = (byte?)ATSI;
                medinetPatient.ATSI = (byte?)ATSI;

                var CountryOfBirth = DatabaseConnectionManagement.MixValue(pracnetPatient.CountryOfBirth, medinetPatient.CountryOfBirth, replaceByPracnet);
                pracnetPatient.CountryOfBirth = CountryOfBirth;
                medinetPatient.CountryOfBirth = CountryOfBirth;

                var CultureBackground = DatabaseConnectionManagement.MixValue(pracnetPatient.CultureBackground, medinetPatient.CultureBackground, replaceByPracnet);
                pracnetPatient.CultureBackground = CultureBackground;
                medinetPatient.CultureBackground = CultureBackground;

                // InterpreterRequired is bool? on both sides with identical names.
                var InterpreterRequired = DatabaseConnectionManagement.MixValue(pracnetPatient.InterpreterRequired, medinetPatient.InterpreterRequired, replaceByPracnet);
                pracnetPatient.InterpreterRequired = (bool?)InterpreterRequired;
                medinetPatient.InterpreterRequired = (bool?)InterpreterRequired;

                var LifeCardNum = DatabaseConnectionManagement.MixValue(pracnetPatient.LifeCardNum, medinetPatient.LifeCardNum, replaceByPracnet);
                pracnetPatient.LifeCardNum = LifeCardNum;
                medinetPatient.LifeCardNum = LifeCardNum;

                // PatientPortalID is int? on both sides, so a null result clears it on both.
                var PatientPortalID = DatabaseConnectionManagement.MixValue(pracnetPatient.PatientPortalID, medinetPatient.PatientPortalID, replaceByPracnet);
                pracnetPatient.PatientPortalID = (int?)PatientPortalID;
                medinetPatient.PatientPortalID = (int?)PatientPortalID;

                var DATE_HCC = DatabaseConnectionManagement.MixValue(pracnetPatient.DATE_HCC, medinetPatient.DATE_HCC, replaceByPracnet);
                pracnetPatient.DATE_HCC = (DateTime?)DATE_HCC;
                medinetPatient.DATE_HCC = (DateTime?)DATE_HCC;


                // DateDeceased is merged like any other nullable date. Whether a patient is marked
                // deceased therefore follows the same replaceByPracnet rule as every other field.
                var DateDeceased = DatabaseConnectionManagement.MixValue(pracnetPatient.DateDeceased, medinetPatient.DateDeceased, replaceByPracnet);
                pracnetPatient.DateDeceased = (DateTime?)DateDeceased;
                medinetPatient.DateDeceased = (DateTime?)DateDeceased;

                var FileNum = DatabaseConnectionManagement.MixValue(pracnetPatient.FileNum, medinetPatient.FileNum, replaceByPracnet);
                pracnetPatient.FileNum = FileNum;
                medinetPatient.FileNum = FileNum;


                // The IHI number and its two status fields are mixed independently, so the number
                // and its statuses can come from different sides.
                var IHINumber = DatabaseConnectionManagement.MixValue(pracnetPatient.IHINumber, medinetPatient.IHINumber, replaceByPracnet);
                pracnetPatient.IHINumber = IHINumber;
                medinetPatient.IHINumber = IHINumber;

                var IHINumberStatus = DatabaseConnectionManagement.MixValue(pracnetPatient.IHINumberStatus, medinetPatient.IHINumberStatus, replaceByPracnet);
                pracnetPatient.IHINumberStatus = IHINumberStatus;
                medinetPatient.IHINumberStatus = IHINumberStatus;

                var IHIRecordStatus = DatabaseConnectionManagement.MixValue(pracnetPatient.IHIRecordStatus, medinetPatient.IHIRecordStatus, replaceByPracnet);
                pracnetPatient.IHIRecordStatus = IHIRecordStatus;
                medinetPatient.IHIRecordStatus = IHIRecordStatus;

                // Pracnet IsAddressSent pairs with Medinet SendAddressInd as non-nullable bool, so
                // the mix must yield a value.
                var IsAddressSent = DatabaseConnectionManagement.MixValue(pracnetPatient.IsAddressSent, medinetPatient.SendAddressInd, replaceByPracnet);
                pracnetPatient.IsAddressSent = (bool)IsAddressSent;
                medinetPatient.SendAddressInd = (bool)IsAddressSent;


                // Pracnet IsCTGCopaymentRegistered pairs with Medinet RegisteredForCTGCopayment.
                var IsCTGCopaymentRegistered = DatabaseConnectionManagement.MixValue(pracnetPatient.IsCTGCopaymentRegistered, medinetPatient.RegisteredForCTGCopayment, replaceByPracnet);
                pracnetPatient.IsCTGCopaymentRegistered = (bool?)IsCTGCopaymentRegistered;
                medinetPatient.RegisteredForCTGCopayment = (bool?)IsCTGCopaymentRegistered;

                // Medinet stores the opposite meaning (DisableePrescribing), so its value is
                // negated before mixing. For example, DisableePrescribing true is passed as false,
                // matching a Pracnet IsEPrescribingEnable of false.
                var IsEPrescribingEnable = DatabaseConnectionManagement.MixValue(pracnetPatient.IsEPrescribingEnable, !medinetPatient.DisableePrescribing, replaceByPracnet);
                pracnetPatient.IsEPrescribingEnable = (bool?)IsEPrescribingEnable;
                // The result is negated back for Medinet. The lifted ! operator on bool? leaves
                // null as null, so a null result clears both sides.
                medinetPatient.DisableePrescribing = !(bool?)IsEPrescribingEnable;

                // Pracnet IsEPrescribingMsgShown pairs with Medinet ShowMessageEPrescription
                // without any negation.
                var IsEPrescribingMsgShown = DatabaseConnectionManagement.MixValue(pracnetPatient.IsEPrescribingMsgShown, medinetPatient.ShowMessageEPrescription, replaceByPracnet);
                pracnetPatient.IsEPrescribingMsgShown = (bool?)IsEPrescribingMsgShown;
                medinetPatient.ShowMessageEPrescription = (bool?)IsEPrescribingMsgShown;



                // The marital status id is byte? on both sides; Pracnet MaritalStatusId pairs with
                // Medinet MaritalStatusID.
                var MaritalStatusId = DatabaseConnectionManagement.MixValue(pracnetPatient.MaritalStatusId, medinetPatient.MaritalStatusID, replaceByPracnet);
                pracnetPatient.MaritalStatusId = (byte?)MaritalStatusId;
                medinetPatient.MaritalStatusID = (byte?)MaritalStatusId;

                var MinorFileNum = DatabaseConnectionManagement.MixValue(pracnetPatient.MinorFileNum, medinetPatient.MinorFileNum, replaceByPracnet);
                pracnetPatient.MinorFileNum = MinorFileNum;
                medinetPatient.MinorFileNum = MinorFileNum;

                var ORIGIN_CODE = DatabaseConnectionManagement.MixValue(pracnetPatient.ORIGIN_CODE, medinetPatient.ORIGIN_CODE, replaceByPracnet);
                pracnetPatient.ORIGIN_CODE = ORIGIN_CODE;
                medinetPatient.ORIGIN_CODE = ORIGIN_CODE;


                // The two PHARM_CODE fields are double? on both sides and are mixed independently.
                var PHARM_CODE_1 = DatabaseConnectionManagement.MixValue(pracnetPatient.PHARM_CODE_1, medinetPatient.PHARM_CODE_1, replaceByPracnet);
                pracnetPatient.PHARM_CODE_1 = (double?)PHARM_CODE_1;
                medinetPatient.PHARM_CODE_1 = (double?)PHARM_CODE_1;

                var PHARM_CODE_2 = DatabaseConnectionManagement.MixValue(pracnetPatient.PHARM_CODE_2, medinetPatient.PHARM_CODE_2, replaceByPracnet);
                pracnetPatient.PHARM_CODE_2 = (double?)PHARM_CODE_2;
                medinetPatient.PHARM_CODE_2 = (double?)PHARM_CODE_2;


                var PREFERRED_DOCTOR = DatabaseConnectionManagement.MixValue(pracnetPatient.PREFERRED_DOCTOR, medinetPatient.PREFERRED_DOCTOR, replaceByPracnet);
                pracnetPatient.PREFERRED_DOCTOR = PREFERRED_DOCTOR;
                medinetPatient.PREFERRED_DOCTOR = PREFERRED_DOCTOR;

                var RESEARCH = DatabaseConnectionManagement.MixValue(pracnetPatient.RESEARCH, medinetPatient.RESEARCH, replaceByPracnet);
                pracnetPatient.RESEARCH = RESEARCH;
                medinetPatient.RESEARCH = RESEARCH;

                var SALUTATION = DatabaseConnectionManagement.MixValue(pracnetPatient.SALUTATION, medinetPatient.SALUTATION, replaceByPracnet);
                pracnetPatient.SALUTATION = SALUTATION;
                medinetPatient.SALUTATION = SALUTATION;

                // STATEMENT_HOLD is a nullable date on both sides despite its name.
                var STATEMENT_HOLD = DatabaseConnectionManagement.MixValue(pracnetPatient.STATEMENT_HOLD, medinetPatient.STATEMENT_HOLD, replaceByPracnet);
                pracnetPatient.STATEMENT_HOLD = (DateTime?)STATEMENT_HOLD;
                medinetPatient.STATEMENT_HOLD = (DateTime?)STATEMENT_HOLD;

                //Private/Health care/WorkCover/
                var Type = DatabaseConnectionManagement.MixValue(pracnetPatient.Type, medinetPatient.Type, replaceByPracnet);
                // Type is cast to non-nullable byte, so the mix must return a value here too.
                pracnetPatient.Type = (byte)Type;
                medinetPatient.Type = (byte)Type;

                // Pracnet WarningMessage pairs with Medinet Message.
                var WarningMessage = DatabaseConnectionManagement.MixValue(pracnetPatient.WarningMessage, medinetPatient.Message, replaceByPracnet);
                pracnetPatient.WarningMessage = WarningMessage;
                medinetPatient.Message = WarningMessage;

                #endregion

                #region Payer
                // Pracnet MedicareNum pairs with Medinet Medicare_.
                var MedicareNum = DatabaseConnectionManagement.MixValue(pracnetPatient.MedicareNum, medinetPatient.Medicare_, replaceByPracnet);
                pracnetPatient.MedicareNum = MedicareNum;
                medinetPatient.Medicare_ = MedicareNum;

                //Medicare Ref Number or Medicare Card Order. ( Byte in Medinet and Char(1) in Pracnet)
                var MedicareRefNum = DatabaseConnectionManagement.MixValue(pracnetPatient.MedicareRefNum, medinetPatient.Medicare_Order, replaceByPracnet);
                // Pracnet keeps the mixed result as text: a result of 2 becomes "2", and null
                // stays null.
                pracnetPatient.MedicareRefNum = MedicareRefNum != null ? MedicareRefNum.ToString() : null;

                // The Medinet value is rebuilt from the new Pracnet text rather than taken from
                // the mix. Clearing it first means text that is empty or does not parse leaves
                // Medinet with null, not its old number.
                medinetPatient.Medicare_Order = null;
                if (!string.IsNullOrEmpty(pracnetPatient.MedicareRefNum))
                {
                    short oShort = 0;
                    // For example, "2" parses to 2 and is stored. "X" fails to parse, so
                    // Medicare_Order stays null even though Pracnet keeps "X".
                    if (short.TryParse(pracnetPatient.MedicareRefNum, out oShort))
                    {
                        medinetPatient.Medicare_Order = oShort;
                    }
                }


                // Pracnet MedicareExpiryDate pairs with Medinet Medicare_Expiry.
                var MedicareExpiryDate = DatabaseConnectionManagement.MixValue(pracnetPatient.MedicareExpiryDate, medinetPatient.Medicare_Expiry, replaceByPracnet);
                pracnetPatient.MedicareExpiryDate = (DateTime?)MedicareExpiryDate;
                medinetPatient.Medicare_Expiry = (DateTime?)MedicareExpiryDate;

                var VeteranNum = DatabaseConnectionManagement.MixValue(pracnetPatient.VeteranNum, medinetPatient.VeteranNum, replaceByPracnet);
                pracnetPatient.VeteranNum = VeteranNum;
                medinetPatient.VeteranNum = VeteranNum;

                var VeteranCardColour = DatabaseConnectionManagement.MixValue(pracnetPatient.VeteranCardColour, medinetPatient.VeteranCardColour, replaceByPracnet);
                pracnetPatient.VeteranCardColour = VeteranCardColour;
                medinetPatient.VeteranCardColour = VeteranCardColour;


                // PensionCode and PensionColour are mixed separately, so they may end up coming
                // from different sides.
                var PensionCode = DatabaseConnectionManagement.MixValue(pracnetPatient.PensionCode, medinetPatient.PensionCode, replaceByPracnet);
                pracnetPatient.PensionCode = PensionCode;
                medinetPatient.PensionCode = PensionCode;


                var PensionColour = DatabaseConnectionManagement.MixValue(pracnetPatient.PensionColour, medinetPatient.PensionColour, replaceByPracnet);
                pracnetPatient.PensionColour = PensionColour;
                medinetPatient.PensionColour = PensionColour;

                // Pracnet PensionExpireDate pairs with Medinet PensionExpire.
                var PensionExpireDate = DatabaseConnectionManagement.MixValue(pracnetPatient.PensionExpireDate, medinetPatient.PensionExpire, replaceByPracnet);
                pracnetPatient.PensionExpireDate = (DateTime?)PensionExpireDate;
                medinetPatient.PensionExpire = (DateTime?)PensionExpireDate;

                var SafetyNetNo = DatabaseConnectionManagement.MixValue(pracnetPatient.SafetyNetNo, medinetPatient.SafetyNetNo, replaceByPracnet);
                pracnetPatient.SafetyNetNo = SafetyNetNo;
                medinetPatient.SafetyNetNo = SafetyNetNo;

                // Pracnet FundId pairs with Medinet FundBrandId.
                var FundId = DatabaseConnectionManagement.MixValue(pracnetPatient.FundId, medinetPatient.FundBrandId, replaceByPracnet);
                pracnetPatient.FundId = FundId;
                medinetPatient.FundBrandId = FundId;


                // Pracnet FundNumber pairs with Medinet HealthFundNum, and FundRef below pairs
                // with HealthFundRef.
                var FundNumber = DatabaseConnectionManagement.MixValue(pracnetPatient.FundNumber, medinetPatient.HealthFundNum, replaceByPracnet);
                pracnetPatient.FundNumber = FundNumber;
                medinetPatient.HealthFundNum = FundNumber;

                var FundRef = DatabaseConnectionManagement.MixValue(pracnetPatient.FundRef, medinetPatient.HealthFundRef, replaceByPracnet);
                pracnetPatient.FundRef = FundRef;
                medinetPatient.HealthFundRef = FundRef;


                var AliasFirstName = DatabaseConnectionManagement.MixValue(pracnetPatient.AliasFirstName, medinetPatient.AliasFirstName, replaceByPracnet);
                pracnetPatient.AliasFirstName = AliasFirstName;
                medinetPatient.AliasFirstName = AliasFirstName;


                // Pracnet AliasSurname pairs with Medinet AliasSurName; only the capitalisation
                // differs.
                var AliasSurName = DatabaseConnectionManagement.MixValue(pracnetPatient.AliasSurname, medinetPatient.AliasSurName, replaceByPracnet);
                pracnetPatient.AliasSurname = AliasSurName;
                medinetPatient.AliasSurName = AliasSurName;
                #endregion


                #region Special handling
                // Account type is not merged with MixValue, because the two sides store different
                // kinds of key (a GUID in Pracnet, an id in Medinet). LinkingConstants converts
                // between them. When only one side is set, the other side is filled from it
                // whatever replaceByPracnet says.
                if (pracnetPatient.AccountTypeGUID != null && medinetPatient.AccountTypeID == null)
                {
                    medinetPatient.AccountTypeID = LinkingConstants.GetMedinetAccountType(pracnetPatient.AccountTypeGUID);
                }
                else if (pracnetPatient.AccountTypeGUID == null && medinetPatient.AccountTypeID != null)
                {
                    // This is the mirror case: Medinet has an id and Pracnet has none, so the
                    // Pracnet GUID is derived from the Medinet id.
                    pracnetPatient.AccountTypeGUID = LinkingConstants.GetPracnetAccountType(medinetPatient.AccountTypeID);
                }
                else if (pracnetPatient.AccountTypeGUID != null && medinetPatient.AccountTypeID != null)
                {
                    // When both sides are set, the flag picks which side is converted onto the
                    // other. When both are null, none of the three branches runs and both stay
                    // null.
                    if (replaceByPracnet)
                    {
                        medinetPatient.AccountTypeID = LinkingConstants.GetMedinetAccountType(pracnetPatient.AccountTypeGUID);
                    }
                    else
                    {
                        pracnetPatient.AccountTypeGUID = LinkingConstants.GetPracnetAccountType(medinetPatient.AccountTypeID);
                    }

                }

                #endregion

                // The deletion fields are copied as a pair from the side the flag favours, without
                // MixValue. A null DeletedDate on that side therefore clears the other side's
                // deletion too.
                if (replaceByPracnet)
                {
                    medinetPatient.DeletedDate = pracnetPatient.DeletedDate;
                    medinetPatient.DeletedGUID = pracnetPatient.DeletedGUID;
                }
                else
                {
                    pracnetPatient.DeletedDate = medinetPatient.DeletedDate;
                    pracnetPatient.DeletedGUID = medinetPatient.DeletedGUID;
                }

                // setup cross reference
                pracnetPatient.MedinetContactGuid = medinetPatient.ContactGUID;
                // Each entity records the other's GUID, while neither entity's own GUID changes. A
                // later link of the same pair writes the same values again.
                medinetPatient.PracnetContactGuid = pracnetPatient.GUID;

                // Changes are only written when the counter has passed 1000. Until then, every
                // mixed value stays as pending changes in the shared contexts.
                if (nCount>1000)
                {
                    // Pracnet is saved before Medinet. If the Medinet save throws, the Pracnet
                    // changes are already written and nCount stays above 1000, so the next call
                    // tries both saves again.
                    DatabaseConnectionManagement.PracnetContext.SaveChanges();
                    DatabaseConnectionManagement.MedinetContext.SaveChanges();
                    nCount = 0;
                    
                }else
                {
                    nCount++;
                }

                // True means both entities were updated in memory, not that anything was saved to
                // either database.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the lookups, casts or saves goes on to the caller instead of
                // becoming a false return.
                throw ex;
            }

        }

        // Check exist the LinkPatient or not
        public bool CheckLinkPatientExist(Guid? linkPatientGUID)
        {
            // A null GUID returns false without querying.
            if (linkPatientGUID == null)
            {
                return false;
            }
            bool isExist = false;

            // The lookup goes to the side opposite the flag: when IsWorkingWithPracnet is false
            // the Pracnet contacts are searched, and when it is true the Medinet contacts are
            // searched.
            if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
            {
                // Any only checks whether a matching patient exists; no entity is loaded. Contacts
                // that are not of the Patient subtype are ignored.
                isExist = DatabaseConnectionManagement.PracnetContext
                                                      .Contacts
                                                      .OfType<Patient>()
                                                      .Any(x => x.GUID == linkPatientGUID.Value);
            }
            else
            {
                isExist = DatabaseConnectionManagement.MedinetContext
                                                      .TContacts
                                                      .OfType<TPatient>()
                                                      .Any(x => x.ContactGUID == linkPatientGUID.Value);
                                                     
            }
            return isExist;
        }

        /// <summary>
        /// Update Patient Information
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        public bool UpdatePatientInfo(ILinkingPatient patient)
        {
            // A null patient returns false before any parameters are built or procedures run.
            if (patient == null)
            {
                return false;
            }

            try
            {
                // The output parameter is created here so the same object can be put into the
                // parameter array and also read after the procedure has run.
                SqlParameter newExternalContactGuidOut = new SqlParameter("@NewExternalContactGUID", SqlDbType.UniqueIdentifier);
                newExternalContactGuidOut.Direction = ParameterDirection.Output;

                // The parameter array can only be null here for a null patient, which was rejected
                // above.
                var sqlParams = this.CreateLinkingParameters(patient, newExternalContactGuidOut);
                if (sqlParams != null && sqlParams.Length > 0)
                {
                    // The procedure name and the target helper are chosen by the same flag. When
                    // working with Pracnet the Medinet update procedure runs; otherwise
                    // sp_UpdatePracnetPatient runs against Pracnet.
                    string updateStoreProceName = "sp_UpdateMedinetPatient";
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                    {
                        updateStoreProceName = "sp_UpdatePracnetPatient";
                    }
                    // IsWorkingWithPracnet is passed as fromPracnet. True sends
                    // sp_UpdateMedinetPatient to the Medinet helper, and false sends
                    // sp_UpdatePracnetPatient to the Pracnet helper. The bool it returns is not
                    // used, and failures arrive as exceptions.
                    UpdatePatientDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet,
                                                                updateStoreProceName,
                                                                DatabaseConnectionManagement.PracnetDatabaseHelper,
                                                                DatabaseConnectionManagement.MedinetDatabaseHelper,
                                                                sqlParams,
                                                                newExternalContactGuidOut);

                    // An output parameter the procedure left unset normally holds DBNull rather
                    // than null, so it passes this check. Its ToString is empty, the parse below
                    // fails, and nothing further is written.
                    if (newExternalContactGuidOut.Value != null)
                    {
                        Guid oNewPatientGuid = Guid.Empty;
                        // Surrounding whitespace is trimmed before parsing. A value that is not a
                        // GUID skips both the SQL update and the change to LinkedContactGUID.
                        if (Guid.TryParse(newExternalContactGuidOut.Value.ToString().Trim(), out oNewPatientGuid))
                        {
                            string updateexternalIdQuery = string.Empty;
                            // The new GUID is written back to the source side. When working with
                            // Pracnet, the Pracnet contact receives the Medinet GUID the procedure
                            // returned.
                            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                updateexternalIdQuery = string.Format(UpdatePracnetExternalIdQuery, oNewPatientGuid, patient.ContactGUID);
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(updateexternalIdQuery);
                            }
                            else
                            {
                                // Otherwise the Medinet contact row for the same ContactGUID
                                // receives the returned Pracnet GUID.
                                updateexternalIdQuery = string.Format(UpdateMedinetExternalIdQuery, oNewPatientGuid, patient.ContactGUID);
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(updateexternalIdQuery);
                            }
                            // The caller's patient object is changed in place, so after the call
                            // it carries the GUID of its counterpart on the other side.
                            patient.LinkedContactGUID = oNewPatientGuid;
                        }
                    }

                }

                // True is returned even when no GUID came back and no external id was written.
                // Database errors come back as exceptions instead.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Pricate methods

        /// <summary>
        /// Builds the full parameter list for both update procedures from one linking patient. The
        /// side-specific values (postal address, account type) are chosen with
        /// IsWorkingWithPracnet. Returns null only for a null patient.
        /// </summary>
        private SqlParameter[] CreateLinkingParameters(ILinkingPatient linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            if (linkingObj == null)
            {
                return null;
            }

            // Every index from 0 to 111 is assigned below, with the output parameter last. Adding
            // a parameter means growing this size and keeping the output slot filled.
            SqlParameter[] parameters = new SqlParameter[112];

            // The numeric third argument is passed through to CreateSqlParameter and differs per
            // field. It has to stay in step with the matching parameter in the stored procedures.
            parameters[0] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1);
            parameters[1] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedContactGUID", linkingObj.LinkedContactGUID);
            parameters[2] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ABN", linkingObj.ABN, 20);
            parameters[3] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ACN", linkingObj.ACN, 20);
            parameters[4] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Address1", linkingObj.Address1, 255);
            parameters[5] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Address2", linkingObj.Address2, 255);
            // Parameter names and property names do not always match, for example @CreatedDate
            // takes RecordCreatedDate and @DOB takes ContactDOB. The parameter name is what the
            // procedure sees.
            parameters[6] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate);
            parameters[7] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID);
            parameters[8] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate);
            parameters[9] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID);
            parameters[10] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DOB", linkingObj.ContactDOB);
            parameters[11] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DOBAccuracyCode", linkingObj.ContactDOBAccuracyCode, 3);
            parameters[12] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Email", linkingObj.Email, 50);
            parameters[13] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@EmergencyContact", linkingObj.EmergencyContact, 255);
            parameters[14] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Fax", linkingObj.FaxNumber, 50);
            parameters[15] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@FirstName", linkingObj.FirstName, 100);
            parameters[16] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Gender", linkingObj.Gender, 50);
            parameters[17] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HomePhone", linkingObj.HomePhone, 50);
            parameters[18] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Aboriginal", linkingObj.Aboriginal);
            parameters[19] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsECEqualsNOK", linkingObj.IsECEqualsNOK);
            parameters[20] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsEmailAcceptable", linkingObj.IsEmailAcceptable);
            parameters[21] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MASameAddress", linkingObj.MASameAddress);
            parameters[22] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsSMSAcceptable", linkingObj.IsSMSAcceptable);
            parameters[23] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsTSI", linkingObj.IsTSI);
            parameters[24] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@KnownAs", linkingObj.KnownAs, 50);
            parameters[25] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MiddleName", linkingObj.MiddleName, 30);
            parameters[26] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Mobile", linkingObj.Mobile, 50);
            parameters[27] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Note", linkingObj.Note, 4000);
            parameters[28] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Occupation", linkingObj.Occupation, 255);
            // The postal parameters are copied from the residential address only when the
            // addresses are flagged as the same and the data comes from Pracnet. In every other
            // case the patient's own MAddress fields are sent.
            if (linkingObj.MASameAddress && DatabaseConnectionManagement.IsWorkingWithPracnet)
            {
                parameters[29] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress1", linkingObj.Address1, 255);
                parameters[30] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress2", linkingObj.Address2, 255);
                parameters[31] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MPostcode", linkingObj.Postcode, 6);
                parameters[32] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MState", linkingObj.State, 50);
                parameters[33] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MSuburb", linkingObj.Suburb, 50);
            }
            else
            {
                // This path also covers MASameAddress true when not working with Pracnet: the
                // postal fields are then sent as the patient holds them.
                parameters[29] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress1", linkingObj.MAddress1, 255);
                parameters[30] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress2", linkingObj.MAddress2, 255);
                parameters[31] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MPostcode", linkingObj.MPostcode, 6);
                parameters[32] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MState", linkingObj.MState, 50);
                parameters[33] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MSuburb", linkingObj.MSuburb, 50);
            }

            parameters[34] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Postcode", linkingObj.Postcode, 6);
            parameters[35] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PreferredName", linkingObj.PreferredName, 50);
            parameters[36] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ResidentialAddressType", linkingObj.ResidentialAddressType, 255);
            parameters[37] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@State", linkingObj.State, 50);
            parameters[38] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Suburb", linkingObj.Suburb, 50);
            // @Surname is filled from ContactSurname, not from a property named Surname.
            parameters[39] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Surname", linkingObj.ContactSurname, 100);
            parameters[40] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Title", linkingObj.Title, 50);
            parameters[41] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate);
            parameters[42] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID);
            parameters[43] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@WorkPhone", linkingObj.WorkPhone, 50);

            // ATSI and MaritalStatusId use the overload that takes an explicit SqlDbType (TinyInt)
            // instead of a number.
            parameters[44] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ATSI", linkingObj.ATSI, SqlDbType.TinyInt);
            parameters[45] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@BankAccountName", linkingObj.BankAccountName, 30);
            parameters[46] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@BankAccountNum", linkingObj.BankAccountNum, 9);
            parameters[47] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@BSBCode", linkingObj.BSBCode, 6);
            parameters[48] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@CommunityCode", linkingObj.CommunityCode, 5);

            // ContactGUID identifies the source patient. UpdatePatientInfo uses the same value
            // afterwards in the WHERE clause of the external id update.
            parameters[49] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ContactGUID", linkingObj.ContactGUID);
            parameters[50] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@CountryOfBirth", linkingObj.CountryOfBirth, 50);
            parameters[51] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@CultureBackground", linkingObj.CultureBackground, 50);
            parameters[52] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DATE_HCC", linkingObj.DATE_HCC);
            parameters[53] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DateDeceased", linkingObj.DateDeceased);
            parameters[54] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@EmergencyGUID", linkingObj.EmergencyGUID);
            parameters[55] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedEmergencyGUID", linkingObj.LinkedEmergencyGUID);
            parameters[56] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@EmergencyNote", linkingObj.EmergencyNote, 255);
            parameters[57] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@EmergencyRelationship", linkingObj.EmergencyRelationship, 100);
            parameters[58] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@EntitlementId", linkingObj.EntitlementId, 20);
            parameters[59] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@FileNum", linkingObj.FileNum, 50);
            parameters[60] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HasConcessionCard", linkingObj.HasConcessionCard);
            parameters[61] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HasEFTRegistered", linkingObj.HasEFTRegistered);
            parameters[62] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IHIAssignedDate", linkingObj.IHIAssignedDate);
            parameters[63] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IHINumber", linkingObj.IHINumber, 16);
            parameters[64] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IHINumberStatus", linkingObj.IHINumberStatus, 50);
            parameters[65] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IHIRecordStatus", linkingObj.IHIRecordStatus, 50);
            parameters[66] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IHIUnresolvedDate", linkingObj.IHIUnresolvedDate);
            parameters[67] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsAddressSent", linkingObj.IsAddressSent);
            parameters[68] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsCTGCopaymentRegistered", linkingObj.IsCTGCopaymentRegistered);
            parameters[69] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsEmergencyEqualsNOK", linkingObj.IsEmergencyEqualsNOK);
            parameters[70] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsEPrescribingEnable", linkingObj.IsEPrescribingEnable);
            parameters[71] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsEPrescribingMsgShown", linkingObj.IsEPrescribingMsgShown);
            parameters[72] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MaritalStatusId", linkingObj.MaritalStatusId, SqlDbType.TinyInt);
            parameters[73] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MinorFileNum", linkingObj.MinorFileNum, 50);
            parameters[74] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedNextOfKinGUID", linkingObj.LinkedNextOfKinGUID);
            parameters[75] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedPayerGUID", linkingObj.LinkedPayerGUID);
            parameters[76] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@NextOfKinNote", linkingObj.NextOfKinNote, 255);
            parameters[77] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@NextOfKinRelationship", linkingObj.NextOfKinRelationship, 100);
            parameters[78] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ORIGIN_CODE", linkingObj.ORIGIN_CODE, 1);
            parameters[79] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PHARM_CODE_1", linkingObj.PHARM_CODE_1);
            parameters[80] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PHARM_CODE_2", linkingObj.PHARM_CODE_2);
            parameters[81] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PREFERRED_DOCTOR", linkingObj.PREFERRED_DOCTOR, 50);
            parameters[82] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@RESEARCH", linkingObj.RESEARCH, 2);
            parameters[83] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@SALUTATION", linkingObj.SALUTATION, 50);
            parameters[84] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@STATEMENT_HOLD", linkingObj.STATEMENT_HOLD);
            parameters[85] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Type", linkingObj.Type);
            parameters[86] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@WarningMessage", linkingObj.WarningMessage, 255);
            parameters[87] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@InterpreterRequired", linkingObj.InterpreterRequired);



            // The Medicare fields are sent under their procedure names. @MedicareOrder is filled
            // from MedicareOrder, while LinkPatientInfo maps a separate pair of fields between the
            // two sides.
            parameters[88] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MedicareNum", linkingObj.MedicareNum, 50);
            parameters[89] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MedicareOrder", linkingObj.MedicareOrder);
            parameters[90] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MedicareExpiry", linkingObj.MedicareExpiry);
            parameters[91] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@VeteranNum", linkingObj.VeteranNum, 50);
            parameters[92] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@VeteranCardColour", linkingObj.VeteranCardColour, 50);
            parameters[93] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PensionCode", linkingObj.PensionCode, 50);
            parameters[94] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PensionColour", linkingObj.PensionColour, 50);

            parameters[95] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PensionExpire", linkingObj.PensionExpire);
            parameters[96] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@SafetyNetNo", linkingObj.SafetyNetNo, 50);
            parameters[97] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@SafetyNetColour", linkingObj.SafetyNetColour, 50);
            parameters[98] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@SafetyNetExpire", linkingObj.SafetyNetExpire);
            parameters[99] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@FundBrandId", linkingObj.FundBrandId, 255);
            parameters[100] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HealthFundName", linkingObj.HealthFundName, 255);
            parameters[101] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HealthFundNum", linkingObj.HealthFundNum, 255);
            parameters[102] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HealthFundRef", linkingObj.HealthFundRef, 255);
            parameters[103] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HealthFundLevel", linkingObj.HealthFundLevel, 255);
            parameters[104] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HealthFundJoinDate", linkingObj.HealthFundJoinDate);

            parameters[105] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@AliasFirstName", linkingObj.AliasFirstName, 30);
            parameters[106] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@AliasSurname", linkingObj.AliasSurname, 30);

            // Both account type parameters are always sent. The value for the other side is
            // derived through LinkingConstants from the source side's value, so the two always
            // come from one origin.
            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
            {
                // For example, when working with Pracnet, PracnetAccountTypeValue is sent as
                // given, and its Medinet form is computed with GetMedinetAccountType.
                parameters[107] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MedinetAccountTypeValue", LinkingConstants.GetMedinetAccountType(linkingObj.PracnetAccountTypeValue));
                parameters[108] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PracnetAccountTypeValue", linkingObj.PracnetAccountTypeValue);
            }
            else
            {
                parameters[107] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MedinetAccountTypeValue", linkingObj.MedinetAccountTypeValue);
                parameters[108] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PracnetAccountTypeValue", LinkingConstants.GetPracnetAccountType(linkingObj.MedinetAccountTypeValue));
            }

            // LifeCardNum is passed with SqlDbType.VarChar instead of a number.
            parameters[109] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LifeCardNum", linkingObj.LifeCardNum, SqlDbType.VarChar);
            parameters[110] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PatientPortalID", linkingObj.PatientPortalID);
            // The output parameter goes last. UpdatePatientInfo reads its Value through the
            // reference it kept, not from this array.
            parameters[111] = newLinkedObjectGuidOut;

            return parameters;
        }

        /// <summary>
        /// Runs the chosen update procedure on the database opposite the source. It throws instead
        /// of returning false on bad input, so its bool result is always true.
        /// </summary>
        private bool UpdatePatientDatabase(bool fromPracnet,
                string updatePatientStoreName,
                DatabaseHelper pracnetDatabaseHelper,
                DatabaseHelper medinetDatabaseHelper,
                SqlParameter[] paramObjs,
                SqlParameter newLinkedObjectGuidOut)
        {
            // Both helpers are required even though only one is used, and Pracnet is checked
            // first. A missing helper throws a plain Exception with a fixed message.
            if (pracnetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Pracnet database.");
            }

            if (medinetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Medinet database.");
            }

            // A null or empty parameter array throws. The array built above always has 112
            // entries.
            if (paramObjs == null || paramObjs.Length == 0)
            {
                throw new Exception("Parameters can not be null or empty.");
            }
            // fromPracnet true runs the procedure on Medinet, and false runs it on Pracnet.
            if (fromPracnet)
            {
                medinetDatabaseHelper.ExecNonQueryProc(updatePatientStoreName, paramObjs);
            }
            else
            {
                pracnetDatabaseHelper.ExecNonQueryProc(updatePatientStoreName, paramObjs);
            }

            // Reached only when the procedure ran without throwing.
            return true;
        }

        #endregion
    }
}

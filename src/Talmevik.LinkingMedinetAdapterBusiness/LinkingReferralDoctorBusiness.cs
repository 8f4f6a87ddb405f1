/*
 * Keeps a referral doctor's contact record in the Pracnet and Medinet databases in step with each
 * other. LinkReferralDoctorInfo loads the matching record from each data context and merges every
 * shared field through DatabaseConnectionManagement.MixValue, with replaceByPracnet passed along.
 * It writes the same merged value to both records, stamps each record with the other's GUID, and
 * saves both contexts only in batches counted by the static nCount. UpdateReferralDoctorInfo turns
 * one contact object into stored procedure parameters through CreateLinkingParameters and runs the
 * procedure against the other database, chosen by IsWorkingWithPracnet. It then writes the GUID
 * the procedure returns back onto the source contact. Both methods work only through the static
 * contexts, database helpers and IsWorkingWithPracnet flag held by DatabaseConnectionManagement,
 * so they share that state with the rest of the adapter.
 */
using System;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterUtils;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using System.Data;
using Talmevik.LinkingMedinetAdapterContracts;
using System.Data.SqlClient;
using Talmevik.Common.Logger;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// Holds no instance state of its own. Everything it reads or changes lives in
    /// DatabaseConnectionManagement or in the static nCount, so separate instances act on the same
    /// contexts and the same batch counter.
    /// </summary>
    public class LinkingReferralDoctorBusiness : ILinkingReferralDoctorBusiness
    {
        /// <summary>
        /// Format template for the Pracnet side. {0} receives the GUID returned by the stored
        /// procedure and {1} the source contact's GUID. Both values are placed inside single
        /// quotes, so they must format as plain GUID text.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = "UPDATE [Contacts] SET [MedinetContactGuid]='{0}' WHERE GUID='{1}'";
        /// <summary>
        /// Medinet counterpart of the template above. It writes the returned GUID into
        /// TContacts.PracnetContactGuid for the row whose ContactGUID matches {1}.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = "UPDATE [TContacts] SET [PracnetContactGuid]='{0}' WHERE ContactGUID='{1}'";

        /// <summary>
        /// Counts successful link calls since the last save. Because it is static, it is shared by
        /// every instance and every caller in the process, and only LinkReferralDoctorInfo reads or
        /// resets it.
        /// </summary>
        public static int nCount = 0;
        #region ILinkingReferralDoctorBusiness Members

        /// <summary>
        /// Merges one Pracnet referring provider and one Medinet referral doctor into identical
        /// field values and cross-links them. Only the ContactGUID of each argument is used, to
        /// look up the tracked entities; all other values come from the database rows. It returns
        /// false when either argument or either row is missing. Otherwise it returns true, even
        /// when the changes are still waiting in the contexts for the next batched save.
        /// </summary>
        public bool LinkReferralDoctorInfo(ILinkingReferralDoctor pracnetObj,
            ILinkingReferralDoctor medinetObj, bool replaceByPracnet)        
        {
            // A missing argument is reported as false rather than an exception, so callers can
            // skip the pair and continue.
            if (pracnetObj == null || medinetObj == null)
            {
                return false;
            }

            try
            {
                // OfType limits the lookup to ReferringRequestingProvider contacts, so a Pracnet
                // contact of another kind with the same GUID is treated as not found.
                // SingleOrDefault returns null when nothing matches and throws when more than one
                // row matches.
                var refDocPracnet = DatabaseConnectionManagement.PracnetContext.Contacts.OfType<ReferringRequestingProvider>().SingleOrDefault(l => l.GUID == pracnetObj.ContactGUID);

                // Nothing has been changed at this point, so returning early leaves both contexts
                // untouched.
                if (refDocPracnet == null) { return false; }

                // Same lookup on the Medinet side, limited to TRefDoc contacts in TContacts.
                var refDocMedinet = DatabaseConnectionManagement.MedinetContext.TContacts.OfType<TRefDoc>().SingleOrDefault(l => l.ContactGUID == medinetObj.ContactGUID);

                // The Pracnet entity is already loaded and tracked here, but it has not been
                // modified yet, so this early return also leaves nothing half-merged.
                if (refDocMedinet == null) { return false; }

                // Every shared field follows the same pattern. MixValue receives the Pracnet
                // value, the Medinet value and replaceByPracnet, and its single result is assigned
                // to both entities, so after each pair of assignments the two records hold the
                // same value for that field.
                var newAbn = DatabaseConnectionManagement.MixValue(refDocPracnet.ABN, refDocMedinet.ABN, replaceByPracnet);
                refDocPracnet.ABN = newAbn;
                refDocMedinet.ABN = newAbn;

                var newAcn = DatabaseConnectionManagement.MixValue(refDocPracnet.ACN, refDocMedinet.ACN, replaceByPracnet);
                refDocPracnet.ACN = newAcn;
                refDocMedinet.ACN = newAcn;

                var newAddress1 = DatabaseConnectionManagement.MixValue(refDocPracnet.Address1, refDocMedinet.Address1, replaceByPracnet);
                refDocPracnet.Address1 = newAddress1;
                refDocMedinet.Address1 = newAddress1;

                var newAddress2 = DatabaseConnectionManagement.MixValue(refDocPracnet.Address2, refDocMedinet.Address2, replaceByPracnet);
                refDocPracnet.Address2 = newAddress2;
                refDocMedinet.Address2 = newAddress2;

                // MixValue's result is cast back to DateTime? before assignment, and the same cast
                // is applied on both sides. Nullable fields therefore keep a null result instead
                // of failing on it.
                var newDOB = DatabaseConnectionManagement.MixValue(refDocPracnet.DOB, refDocMedinet.Dob, replaceByPracnet);
                refDocPracnet.DOB = (DateTime?)newDOB;
                refDocMedinet.Dob = (DateTime?)newDOB;

                var newDOBAccuracyCode = DatabaseConnectionManagement.MixValue(refDocPracnet.DOBAccuracyCode, refDocMedinet.DobAccuracyCode, replaceByPracnet);
                refDocPracnet.DOBAccuracyCode = newDOBAccuracyCode;
                refDocMedinet.DobAccuracyCode = newDOBAccuracyCode;

                var newEmail = DatabaseConnectionManagement.MixValue(refDocPracnet.Email, refDocMedinet.Email, replaceByPracnet);
                refDocPracnet.Email = newEmail;
                refDocMedinet.Email = newEmail;

                var newEmergencyContact = DatabaseConnectionManagement.MixValue(refDocPracnet.EmergencyContact, refDocMedinet.EmergencyContact, replaceByPracnet);
                refDocPracnet.EmergencyContact = newEmergencyContact;
                refDocMedinet.EmergencyContact = newEmergencyContact;

                var newFax = DatabaseConnectionManagement.MixValue(refDocPracnet.Fax, refDocMedinet.FAX, replaceByPracnet);
                refDocPracnet.Fax = newFax;
                refDocMedinet.FAX = newFax;

                var newFirstName = DatabaseConnectionManagement.MixValue(refDocPracnet.FirstName, refDocMedinet.FirstName, replaceByPracnet);
                refDocPracnet.FirstName = newFirstName;
                refDocMedinet.FirstName = newFirstName;

                var newGender = DatabaseConnectionManagement.MixValue(refDocPracnet.Gender, refDocMedinet.Gender, replaceByPracnet);
                refDocPracnet.Gender = newGender;
                refDocMedinet.Gender = newGender;

                var newHomePhone = DatabaseConnectionManagement.MixValue(refDocPracnet.HomePhone, refDocMedinet.HomePhone, replaceByPracnet);
                refDocPracnet.HomePhone = newHomePhone;
                refDocMedinet.HomePhone = newHomePhone;

                // Pracnet IsAboriginal is paired with Medinet Aboriginal; the field names differ
                // between the schemas but hold the same value after the merge.
                var newIsAboriginal = DatabaseConnectionManagement.MixValue(refDocPracnet.IsAboriginal, refDocMedinet.Aboriginal, replaceByPracnet);
                refDocPracnet.IsAboriginal = (bool?)newIsAboriginal;
                refDocMedinet.Aboriginal = (bool?)newIsAboriginal;

                // The merged same-address flag is cast to a non-nullable bool. It is reused
                // further down to decide whether postal fields are copied from the residential
                // address or merged on their own.
                var newIsPAEqualsRA = DatabaseConnectionManagement.MixValue(refDocPracnet.IsPAEqualsRA, refDocMedinet.MASameAddress, replaceByPracnet);
                refDocPracnet.IsPAEqualsRA = (bool)newIsPAEqualsRA;
                refDocMedinet.MASameAddress = (bool)newIsPAEqualsRA;

                var newIsTSI = DatabaseConnectionManagement.MixValue(refDocPracnet.IsTSI, refDocMedinet.TSI, replaceByPracnet);
                refDocPracnet.IsTSI = (bool?)newIsTSI;
                refDocMedinet.TSI = (bool?)newIsTSI;

                var newKnownAs = DatabaseConnectionManagement.MixValue(refDocPracnet.KnownAs, refDocMedinet.KnownAs, replaceByPracnet);
                refDocPracnet.KnownAs = newKnownAs;
                refDocMedinet.KnownAs = newKnownAs;

                var newMiddleName = DatabaseConnectionManagement.MixValue(refDocPracnet.MiddleName, refDocMedinet.MiddleName, replaceByPracnet);
                refDocPracnet.MiddleName = newMiddleName;
                refDocMedinet.MiddleName = newMiddleName;

                var newMobile = DatabaseConnectionManagement.MixValue(refDocPracnet.Mobile, refDocMedinet.Mobile, replaceByPracnet);
                refDocPracnet.Mobile = newMobile;
                refDocMedinet.Mobile = newMobile;

                var newNote = DatabaseConnectionManagement.MixValue(refDocPracnet.Note, refDocMedinet.Note, replaceByPracnet);
                refDocPracnet.Note = newNote;
                refDocMedinet.Note = newNote;

                var newOccupation = DatabaseConnectionManagement.MixValue(refDocPracnet.Occupation, refDocMedinet.Occupation, replaceByPracnet);
                refDocPracnet.Occupation = newOccupation;
                refDocMedinet.Occupation = newOccupation;

                var newPostcode = DatabaseConnectionManagement.MixValue(refDocPracnet.Postcode, refDocMedinet.Postcode, replaceByPracnet);
                refDocPracnet.Postcode = newPostcode;
                refDocMedinet.Postcode = newPostcode;

                var newPreferredName = DatabaseConnectionManagement.MixValue(refDocPracnet.PreferredName, refDocMedinet.PreferredName, replaceByPracnet);
                refDocPracnet.PreferredName = newPreferredName;
                refDocMedinet.PreferredName = newPreferredName;

                var newState = DatabaseConnectionManagement.MixValue(refDocPracnet.State, refDocMedinet.State, replaceByPracnet);
                refDocPracnet.State = newState;
                refDocMedinet.State = newState;

                var newSuburb = DatabaseConnectionManagement.MixValue(refDocPracnet.Suburb, refDocMedinet.Suburb, replaceByPracnet);
                refDocPracnet.Suburb = newSuburb;
                refDocMedinet.Suburb = newSuburb;

                var newSurname = DatabaseConnectionManagement.MixValue(refDocPracnet.Surname, refDocMedinet.SurName, replaceByPracnet);
                refDocPracnet.Surname = newSurname;
                refDocMedinet.SurName = newSurname;

                var newTitle = DatabaseConnectionManagement.MixValue(refDocPracnet.Title, refDocMedinet.Title, replaceByPracnet);
                refDocPracnet.Title = newTitle;
                refDocMedinet.Title = newTitle;

                var newWorkPhone = DatabaseConnectionManagement.MixValue(refDocPracnet.WorkPhone, refDocMedinet.WorkPhone, replaceByPracnet);
                refDocPracnet.WorkPhone = newWorkPhone;
                refDocMedinet.WorkPhone = newWorkPhone;

                // ProviderNum is capped at 8 characters on both sides, matching the size-8
                // @ProviderNum parameter used in CreateLinkingParameters. For example, a merged
                // value "1234567AB" (9 characters) logs a warning and becomes "1234567A". Null,
                // empty and whitespace values pass through unchanged.
                var newProviderNum = DatabaseConnectionManagement.MixValue(refDocPracnet.ProviderNum, refDocMedinet.ProviderNum, replaceByPracnet);
                if (!string.IsNullOrWhiteSpace(newProviderNum) && newProviderNum.Length > 8)
                {
                    ErrorLogger.WriteLog(string.Format("ProviderNum: '{0}' length greater than 8 characters.", newProviderNum), Talmevik.Common.Enums.ErrorLogLevel.Warn);
                    newProviderNum = newProviderNum.Substring(0, 8);
                }
                refDocPracnet.ProviderNum = newProviderNum;
                refDocMedinet.ProviderNum = newProviderNum;

                // Pracnet UsePathologyStdForm is paired with Medinet STD_FORM and cast to a
                // non-nullable bool for both.
                var newUsePathologyStdForm = DatabaseConnectionManagement.MixValue(refDocPracnet.UsePathologyStdForm, refDocMedinet.STD_FORM, replaceByPracnet);
                refDocPracnet.UsePathologyStdForm = (bool)newUsePathologyStdForm;
                refDocMedinet.STD_FORM = (bool)newUsePathologyStdForm;

                // Pracnet Speciality is paired with Medinet Specialist.
                var newSpeciality = DatabaseConnectionManagement.MixValue(refDocPracnet.Speciality, refDocMedinet.Specialist, replaceByPracnet);
                refDocPracnet.Speciality = newSpeciality;
                refDocMedinet.Specialist = newSpeciality;

                // The merged type is cast to byte for both records, so the value must fit the byte
                // range.
                var newType = DatabaseConnectionManagement.MixValue(refDocPracnet.Type, refDocMedinet.Type, replaceByPracnet);
                refDocPracnet.Type = (byte)newType;
                refDocMedinet.Type = (byte)newType;

                // Pairings follow the code as written. Pracnet ExternalID is merged with Medinet
                // eClinicID here, and in the next step Pracnet eClinicId is merged with Medinet
                // ReferralNetID. Renaming either side means updating the matching pair together.
                var newMessagingID = DatabaseConnectionManagement.MixValue(refDocPracnet.ExternalID, refDocMedinet.eClinicID, replaceByPracnet);
                refDocPracnet.ExternalID = newMessagingID;
                refDocMedinet.eClinicID = newMessagingID;

                var newHealthLinkId = DatabaseConnectionManagement.MixValue(refDocPracnet.eClinicId, refDocMedinet.ReferralNetID, replaceByPracnet);
                refDocPracnet.eClinicId = newHealthLinkId;
                refDocMedinet.ReferralNetID = newHealthLinkId;

                // GroupId is cast to int? so a null result stays null on both records.
                var newGroupId = DatabaseConnectionManagement.MixValue(refDocPracnet.GroupId, refDocMedinet.GroupId, replaceByPracnet);
                refDocPracnet.GroupId = (int?)newGroupId;
                refDocMedinet.GroupId = (int?)newGroupId;

                var newProviderTypeCode = DatabaseConnectionManagement.MixValue(refDocPracnet.ProviderTypeCode, refDocMedinet.ProviderTypeCode, replaceByPracnet);
                refDocPracnet.ProviderTypeCode = newProviderTypeCode;
                refDocMedinet.ProviderTypeCode = newProviderTypeCode;

                // When the merged flag says the postal address equals the residential one, both
                // records get their postal fields straight from the merged residential values. Any
                // postal values already stored are overwritten and not passed through MixValue.
                if ((bool)newIsPAEqualsRA)
                {
                    refDocPracnet.PostalAddress1 = newAddress1;
                    refDocPracnet.PostalAddress2 = newAddress2;
                    refDocPracnet.PostalPostcode = newPostcode;
                    refDocPracnet.PostalState = newState;
                    refDocPracnet.PostalSuburb = newSuburb;

                    refDocMedinet.MAddress1 = newAddress1;
                    refDocMedinet.MAddress2 = newAddress2;
                    refDocMedinet.MPostcode = newPostcode;
                    refDocMedinet.MState = newState;
                    refDocMedinet.MSuburb = newSuburb;
                }
                else
                {
                    // When the addresses differ, each postal field is merged on its own. All five
                    // results are computed before any are assigned, so both records receive the
                    // same set.
                    var newPostalAddress1 = DatabaseConnectionManagement.MixValue(refDocPracnet.PostalAddress1, refDocMedinet.MAddress1, replaceByPracnet);
                    var newPostalAddress2 = DatabaseConnectionManagement.MixValue(refDocPracnet.PostalAddress2, refDocMedinet.MAddress2, replaceByPracnet);
                    var newPostalPostcode = DatabaseConnectionManagement.MixValue(refDocPracnet.PostalPostcode, refDocMedinet.MPostcode, replaceByPracnet);
                    var newPostalState = DatabaseConnectionManagement.MixValue(refDocPracnet.PostalState, refDocMedinet.MState, replaceByPracnet);
                    var newPostalSuburb = DatabaseConnectionManagement.MixValue(refDocPracnet.PostalSuburb, refDocMedinet.MSuburb, replaceByPracnet);

                    refDocPracnet.PostalAddress1 = newPostalAddress1;
                    refDocPracnet.PostalAddress2 = newPostalAddress2;
                    refDocPracnet.PostalPostcode = newPostalPostcode;
                    refDocPracnet.PostalState = newPostalState;
                    refDocPracnet.PostalSuburb = newPostalSuburb;

                    refDocMedinet.MAddress1 = newPostalAddress1;
                    refDocMedinet.MAddress2 = newPostalAddress2;
                    refDocMedinet.MPostcode = newPostalPostcode;
                    refDocMedinet.MState = newPostalState;
                    refDocMedinet.MSuburb = newPostalSuburb;
                }

                // Attention links point at other contacts, so they are carried across through the
                // referenced contact's own cross-reference GUID rather than copied directly. If
                // only Pracnet has one, Medinet receives the Pracnet attention contact's
                // MedinetContactGuid. If both have one, replaceByPracnet decides the direction. If
                // only Medinet has one, Pracnet receives TAttention.PracnetContactGuid. If neither
                // has one, nothing changes.
                if (refDocPracnet.AttentionGUID != null)
                {
                    if (refDocMedinet.AttentionGUID == null)
                    {
                        refDocMedinet.AttentionGUID = refDocPracnet.Attention.MedinetContactGuid;
                    }
                    else
                    {
                        if (replaceByPracnet)
                        {
                            refDocMedinet.AttentionGUID = refDocPracnet.Attention.MedinetContactGuid;
                        }
                        else
                        {
                            refDocPracnet.AttentionGUID = refDocMedinet.TAttention.PracnetContactGuid;
                        }
                    }
                }
                else if (refDocMedinet.AttentionGUID != null)
                {
                    refDocPracnet.AttentionGUID = refDocMedinet.TAttention.PracnetContactGuid;
                }

                // ServiceType is merged the same way as the other fields, after the attention
                // handling.
                var newServiceType = DatabaseConnectionManagement.MixValue(refDocPracnet.ServiceType, refDocMedinet.ServiceType, replaceByPracnet);
                refDocPracnet.ServiceType = newServiceType;
                refDocMedinet.ServiceType = newServiceType;

                // Each record stores the other's primary GUID, which is the link that makes the
                // pair recognisable as matched later.
                refDocPracnet.MedinetContactGuid = refDocMedinet.ContactGUID;
                refDocMedinet.PracnetContactGuid = refDocPracnet.GUID;

                // Saving is batched. nCount starts at 0 and is incremented on each successful call
                // until it reaches 101, and the call that then finds 101 > 100 saves both contexts
                // and resets the counter. The first save therefore happens on the 102nd successful
                // call. Earlier merges stay pending in the shared contexts until then. Pracnet is
                // saved before Medinet.
                if (nCount > 100)
                {
                    DatabaseConnectionManagement.PracnetContext.SaveChanges();
                    DatabaseConnectionManagement.MedinetContext.SaveChanges();
                    nCount = 0;
                }
                else
                {
                    nCount++;
                }
                return true;
            }
            catch (Exception exc)
            {
                // Exceptions from the lookups, the casts, the attention navigation or SaveChanges
                // are rethrown to the caller instead of being turned into a false result.
                throw exc;
            }
        }

        /// <summary>
        /// Pushes one contact to the opposite database through a stored procedure and records the
        /// GUID it returns. A null referralDoctor gives null parameters, so nothing runs and the
        /// method still returns true. Exceptions from the procedure or the follow-up update
        /// propagate.
        /// </summary>
        public bool UpdateReferralDoctorInfo(ILinkingReferralDoctor referralDoctor)
        {
            try
            {
                // The output parameter is created here so the same instance can be placed in the
                // parameter array and read back after the procedure runs.
                var newLinkedObjectGuidOut = new SqlParameter("@NewLinkedObjectGUID", SqlDbType.UniqueIdentifier)
                {
                    Direction = ParameterDirection.Output
                };
                // CreateLinkingParameters always fills all 59 slots for a non-null contact, so the
                // length check below passes whenever referralDoctor is not null.
                SqlParameter[] parameters = CreateLinkingParameters(referralDoctor, newLinkedObjectGuidOut);
                if (parameters != null && parameters.Length > 0)
                {
                    // The procedure targets the opposite side. When working with Pracnet, the
                    // Medinet procedure is called, and the other way round.
                    string strSP = DatabaseConnectionManagement.IsWorkingWithPracnet ? "sp_UpdateMedinetReferralDoctor" : "sp_UpdatePracnetReferralDoctor";
                    LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet, strSP,
                                          DatabaseConnectionManagement.PracnetDatabaseHelper, DatabaseConnectionManagement.MedinetDatabaseHelper, parameters, newLinkedObjectGuidOut);

                    // After the call the output value may be DBNull rather than null. DBNull
                    // converts to an empty string, so TryParse fails and no update is made; only a
                    // value that parses as a Guid is written back.
                    if (newLinkedObjectGuidOut.Value != null)
                    {
                        Guid id = Guid.Empty;
                        if (Guid.TryParse(newLinkedObjectGuidOut.Value.ToString().Trim(), out id))
                        {
                            string strQuery = string.Empty;
                            // The returned GUID is written to the source side's own row, matched
                            // by the contact's ContactGUID. Pracnet stores it in
                            // Contacts.MedinetContactGuid and Medinet stores it in
                            // TContacts.PracnetContactGuid.
                            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                strQuery = string.Format(UpdatePracnetExternalIdQuery, id, referralDoctor.ContactGUID);
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(strQuery);
                            }
                            else
                            {
                                strQuery = string.Format(UpdateMedinetExternalIdQuery, id, referralDoctor.ContactGUID);
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(strQuery);
                            }
                            // The in-memory contact also receives the new linked GUID, so the
                            // caller sees the link without reloading.
                            referralDoctor.LinkedContactGUID = id;
                        }
                    }
                }
                // The result is true whether or not a GUID came back; failures surface only as
                // exceptions.
                return true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Builds the full stored procedure argument list from one contact, using
        /// newLinkedObjectGuidOut as the output slot. It returns null only when the contact is
        /// null. The third argument to CreateSqlParameter gives the size for text values, for
        /// example 255 for addresses and 6 for postcodes.
        /// </summary>
        private SqlParameter[] CreateLinkingParameters(ILinkingReferralDoctor linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            if (linkingObj == null)
            {
                return null;
            }

            // Every index from 0 to 58 is assigned below in either branch, so the returned array
            // has no empty slots. Adding a parameter means raising this size.
            SqlParameter[] parameterArray = new SqlParameter[59];
            parameterArray[0] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1);
            parameterArray[1] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedContactGUID", linkingObj.LinkedContactGUID);
            parameterArray[2] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ABN", linkingObj.ABN, 20);
            parameterArray[3] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ACN", linkingObj.ACN, 20);
            parameterArray[4] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Address1", linkingObj.Address1, 255);
            parameterArray[5] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Address2", linkingObj.Address2, 255);
            parameterArray[6] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate);
            parameterArray[7] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID);
            parameterArray[8] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate);
            parameterArray[9] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID);
            parameterArray[10] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DOB", linkingObj.ContactDOB);
            parameterArray[11] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DOBAccuracyCode", linkingObj.ContactDOBAccuracyCode, 3);
            parameterArray[12] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Email", linkingObj.Email, 50);
            parameterArray[13] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@EmergencyContact", linkingObj.EmergencyContact, 255);
            parameterArray[14] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Fax", linkingObj.FaxNumber, 50);
            parameterArray[15] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@FirstName", linkingObj.FirstName, 100);
            parameterArray[16] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Gender", linkingObj.Gender, 50);
            parameterArray[17] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HomePhone", linkingObj.HomePhone, 50);
            parameterArray[18] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Aboriginal", linkingObj.Aboriginal);
            parameterArray[19] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsECEqualsNOK", linkingObj.IsECEqualsNOK);
            parameterArray[20] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsEmailAcceptable", linkingObj.IsEmailAcceptable);
            parameterArray[21] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MASameAddress", linkingObj.MASameAddress);
            parameterArray[22] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsSMSAcceptable", linkingObj.IsSMSAcceptable);
            parameterArray[23] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsTSI", linkingObj.IsTSI);
            parameterArray[24] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@KnownAs", linkingObj.KnownAs, 50);
            parameterArray[25] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MiddleName", linkingObj.MiddleName, 30);
            parameterArray[26] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Mobile", linkingObj.Mobile, 50);
            parameterArray[27] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Note", linkingObj.Note, 4000);
            parameterArray[28] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Occupation", linkingObj.Occupation, 255);
            // When the mailing address equals the residential one and the source is Pracnet, the
            // mailing parameters are taken from the residential fields. In every other case,
            // including Medinet sources with the same flag set, the contact's own M fields are
            // sent.
            if (linkingObj.MASameAddress && DatabaseConnectionManagement.IsWorkingWithPracnet)
            {
                parameterArray[29] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress1", linkingObj.Address1, 255);
                parameterArray[30] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress2", linkingObj.Address2, 255);
                parameterArray[31] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MPostcode", linkingObj.Postcode, 6);
                parameterArray[32] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MState", linkingObj.State, 50);
                parameterArray[33] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MSuburb", linkingObj.Suburb, 50);
            }
            else
            {
                parameterArray[29] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress1", linkingObj.MAddress1, 255);
                parameterArray[30] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress2", linkingObj.MAddress2, 255);
                parameterArray[31] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MPostcode", linkingObj.MPostcode, 6);
                parameterArray[32] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MState", linkingObj.MState, 50);
                parameterArray[33] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MSuburb", linkingObj.MSuburb, 50);
            }
            parameterArray[34] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Postcode", linkingObj.Postcode, 6);
            parameterArray[35] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PreferredName", linkingObj.PreferredName, 50);
            parameterArray[36] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ResidentialAddressType", linkingObj.ResidentialAddressType, 255);
            parameterArray[37] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@State", linkingObj.State, 50);
            parameterArray[38] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Suburb", linkingObj.Suburb, 50);
            parameterArray[39] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Surname", linkingObj.ContactSurname, 100);
            parameterArray[40] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Title", linkingObj.Title, 50);
            parameterArray[41] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate);
            parameterArray[42] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID);
            parameterArray[43] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@WorkPhone", linkingObj.WorkPhone, 50);
            parameterArray[44] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ContactGUID", linkingObj.ContactGUID);
            // Size 8 matches the ProviderNum cap applied in LinkReferralDoctorInfo.
            parameterArray[45] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ProviderNum", linkingObj.ProviderNum, 8);
            parameterArray[46] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@UsePathologyStdForm", linkingObj.UsePathologyStdForm);
            parameterArray[47] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@UseCytologyStdForm", linkingObj.UseCytologyStdForm);
            parameterArray[48] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Speciality", linkingObj.Speciality, 255);
            parameterArray[49] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Type", linkingObj.ContactType);
            parameterArray[50] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MessagingID", linkingObj.RefDocMessagingID, 255);
            parameterArray[51] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HealthLinkId", linkingObj.HealthLinkId, 255);
            parameterArray[52] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HPINumber", linkingObj.HPINumber, 16);
            parameterArray[53] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@GroupId", linkingObj.GroupId);
            parameterArray[54] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ProviderTypeCode", linkingObj.ProviderTypeCode, 5);
            parameterArray[55] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ServiceType", linkingObj.ServiceType, 255);
            parameterArray[56] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ExternalID", linkingObj.RefDocExternalID, 255);
            // The caller's output parameter instance is placed directly in the array, so the value
            // the procedure writes can be read from the caller's own reference afterwards.
            parameterArray[57] = newLinkedObjectGuidOut;
            // @LinkedAttentionGUID is placed after the output parameter.
            parameterArray[58] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedAttentionGUID", linkingObj.LinkedAttentionGUID);
            return parameterArray;
        }

        #endregion
    }
}

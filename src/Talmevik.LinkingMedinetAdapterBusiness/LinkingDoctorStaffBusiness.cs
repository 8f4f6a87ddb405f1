/*
 * Keeps a Pracnet employee record and a Medinet doctor/staff record in step, either by merging two
 * loaded entities or by pushing one record to the other database through a stored procedure.
 * LinkDoctorStaffInfo loads both entities through the shared contexts in
 * DatabaseConnectionManagement, writes one merged value into each pair of matching fields, and
 * links their GUIDs to each other. It saves both contexts only in batches counted by the static
 * nCount. UpdateDoctorStaffInfo turns an ILinkingDoctorStaff into the array built by
 * CreateLinkingParameters, runs the stored procedure for the current direction, and stores the
 * GUID the procedure returns as the external link on the current side. The first path takes its
 * direction from the replaceByPracnet argument, and the second from
 * DatabaseConnectionManagement.IsWorkingWithPracnet.
 */
using System;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterUtils;
using System.Data.SqlClient;
using System.Data;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// Holds no instance state of its own, but every instance shares the static nCount counter and
    /// the contexts and database helpers exposed statically by DatabaseConnectionManagement.
    /// </summary>
    public class LinkingDoctorStaffBusiness : ILinkingDoctorStaffBusiness
    {
        #region Fields
        /// <summary>
        /// Sets the Medinet GUID on a Pracnet Contacts row; string.Format puts the GUID returned by
        /// the stored procedure into {0} and the contact's own GUID into {1}, both inside quotes.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = "UPDATE [Contacts] SET [MedinetContactGuid]='{0}' WHERE GUID='{1}'";
        /// <summary>
        /// Medinet counterpart of the query above: it writes the Pracnet GUID into the TContacts
        /// row found by ContactGUID, with the same placeholder order.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = "UPDATE [TContacts] SET [PracnetContactGuid]='{0}' WHERE ContactGUID='{1}'";
        /// <summary>
        /// Counts the pairs linked since the last save in LinkDoctorStaffInfo; being static and
        /// public, it is shared by all instances and can be read or reset outside this class.
        /// </summary>
        public static int nCount = 0;
       
        #endregion

        #region Implements ILinkingDoctorStaffBusiness
        /// <summary>
        /// Merges one Pracnet employee and one Medinet doctor/staff record field by field, so that
        /// afterwards both hold the same value for each mapped field, and then links them to each
        /// other. Returns false when either argument is null or either record is not found, and
        /// otherwise true, even though the changes reach the databases only when a batch save runs.
        /// </summary>
        public bool LinkDoctorStaffInfo(ILinkingDoctorStaff pracnetObj, ILinkingDoctorStaff medinetObj, bool replaceByPracnet)
        {
            // Nothing is loaded or changed when either side is missing, and the caller gets false
            // rather than an exception.
            if (pracnetObj == null || medinetObj == null)
            {
                return false;
            }
            try
            {
                // Only the ContactGUID of each argument is used; every field value is read from
                // the entities loaded here. SingleOrDefault throws if more than one Employee has
                // the GUID, and that exception is rethrown by the catch below.
                Employee employee = DatabaseConnectionManagement.PracnetContext.Contacts.OfType<Employee>().SingleOrDefault(d => d.GUID == pracnetObj.ContactGUID);
                if (employee == null)
                {
                    return false;
                }

                // This lookup runs only after the employee is found, so a missing employee returns
                // false without querying Medinet.
                TDocStaff medinetDocstaff = DatabaseConnectionManagement.MedinetContext.TContacts.OfType<TDocStaff>().SingleOrDefault(d => d.ContactGUID == medinetObj.ContactGUID);
                if (medinetDocstaff == null)
                {
                    return false;
                }

                // Every mapped field follows this pattern: MixValue receives the Pracnet value
                // first, then the Medinet value and the direction flag, and its one result is
                // assigned to both entities so the pair cannot differ on that field.
                string abnValue = DatabaseConnectionManagement.MixValue(employee.ABN, medinetDocstaff.ABN, replaceByPracnet);
                employee.ABN = abnValue;
                medinetDocstaff.ABN = abnValue;

                string acnValue = DatabaseConnectionManagement.MixValue(employee.ACN, medinetDocstaff.ACN, replaceByPracnet);
                employee.ACN = acnValue;
                medinetDocstaff.ACN = acnValue;

                string residentialAdd1 = DatabaseConnectionManagement.MixValue(employee.Address1, medinetDocstaff.Address1, replaceByPracnet);
                employee.Address1 = residentialAdd1;
                medinetDocstaff.Address1 = residentialAdd1;

                string residentialAdd2 = DatabaseConnectionManagement.MixValue(employee.Address2, medinetDocstaff.Address2, replaceByPracnet);
                employee.Address2 = residentialAdd2;
                medinetDocstaff.Address2 = residentialAdd2;

                // Value-typed fields come back from MixValue as object and are unboxed here; a
                // null result unboxes to a null DateTime? without error.
                object dobValue = DatabaseConnectionManagement.MixValue(employee.DOB, medinetDocstaff.Dob, replaceByPracnet);
                employee.DOB = (DateTime?)dobValue;
                medinetDocstaff.Dob = (DateTime?)dobValue;

                string dobAccuracyCodeValue = DatabaseConnectionManagement.MixValue(employee.DOBAccuracyCode, medinetDocstaff.DobAccuracyCode, replaceByPracnet);
                employee.DOBAccuracyCode = dobAccuracyCodeValue;
                medinetDocstaff.DobAccuracyCode = dobAccuracyCodeValue;

                string emailValue = DatabaseConnectionManagement.MixValue(employee.Email, medinetDocstaff.Email, replaceByPracnet);
                employee.Email = emailValue;
                medinetDocstaff.Email = emailValue;

                string emergencyContactValue = DatabaseConnectionManagement.MixValue(employee.EmergencyContact, medinetDocstaff.EmergencyContact, replaceByPracnet);
                employee.EmergencyContact = emergencyContactValue;
                medinetDocstaff.EmergencyContact = emergencyContactValue;

                string faxValue = DatabaseConnectionManagement.MixValue(employee.Fax, medinetDocstaff.FAX, replaceByPracnet);
                employee.Fax = faxValue;
                medinetDocstaff.FAX = faxValue;

                string firstNameValue = DatabaseConnectionManagement.MixValue(employee.FirstName, medinetDocstaff.FirstName, replaceByPracnet);
                employee.FirstName = firstNameValue;
                medinetDocstaff.FirstName = firstNameValue;

                string genderValue = DatabaseConnectionManagement.MixValue(employee.Gender, medinetDocstaff.Gender, replaceByPracnet);
                employee.Gender = genderValue;
                medinetDocstaff.Gender = genderValue;

                string homePhoneValue = DatabaseConnectionManagement.MixValue(employee.HomePhone, medinetDocstaff.HomePhone, replaceByPracnet);
                employee.HomePhone = homePhoneValue;
                medinetDocstaff.HomePhone = homePhoneValue;

                object aboriginal = DatabaseConnectionManagement.MixValue(employee.IsAboriginal, medinetDocstaff.Aboriginal, replaceByPracnet);
                employee.IsAboriginal = (bool?)aboriginal;
                medinetDocstaff.Aboriginal = (bool?)aboriginal;

                // This result is unboxed to plain bool, so it must be a boxed bool, because a null
                // would throw NullReferenceException. The same value later decides how the postal
                // address is filled.
                object isPAEqualsRA = DatabaseConnectionManagement.MixValue(employee.IsPAEqualsRA, medinetDocstaff.MASameAddress, replaceByPracnet);
                employee.IsPAEqualsRA = (bool)isPAEqualsRA;
                medinetDocstaff.MASameAddress = (bool)isPAEqualsRA;

                object istsi = DatabaseConnectionManagement.MixValue(employee.IsTSI, medinetDocstaff.TSI, replaceByPracnet);
                employee.IsTSI = (bool?)istsi;
                medinetDocstaff.TSI = (bool?)istsi;

                string knownasValue = DatabaseConnectionManagement.MixValue(employee.KnownAs, medinetDocstaff.KnownAs, replaceByPracnet);
                employee.KnownAs = knownasValue;
                medinetDocstaff.KnownAs = knownasValue;

                string middleNameValue = DatabaseConnectionManagement.MixValue(employee.MiddleName, medinetDocstaff.MiddleName, replaceByPracnet);
                employee.MiddleName = middleNameValue;
                medinetDocstaff.MiddleName = middleNameValue;

                string mobileValue = DatabaseConnectionManagement.MixValue(employee.Mobile, medinetDocstaff.Mobile, replaceByPracnet);
                employee.Mobile = mobileValue;
                medinetDocstaff.Mobile = mobileValue;

                string noteValue = DatabaseConnectionManagement.MixValue(employee.Note, medinetDocstaff.Note, replaceByPracnet);
                employee.Note = noteValue;
                medinetDocstaff.Note = noteValue;

                string occupationValue = DatabaseConnectionManagement.MixValue(employee.Occupation, medinetDocstaff.Occupation, replaceByPracnet);
                employee.Occupation = occupationValue;
                medinetDocstaff.Occupation = occupationValue;

                string postcodeValue = DatabaseConnectionManagement.MixValue(employee.Postcode, medinetDocstaff.Postcode, replaceByPracnet);
                employee.Postcode = postcodeValue;
                medinetDocstaff.Postcode = postcodeValue;

                string preferredNameValue = DatabaseConnectionManagement.MixValue(employee.PreferredName, medinetDocstaff.PreferredName, replaceByPracnet);
                employee.PreferredName = preferredNameValue;
                medinetDocstaff.PreferredName = preferredNameValue;

                string stateValue = DatabaseConnectionManagement.MixValue(employee.State, medinetDocstaff.State, replaceByPracnet);
                employee.State = stateValue;
                medinetDocstaff.State = stateValue;

                string suburbValue = DatabaseConnectionManagement.MixValue(employee.Suburb, medinetDocstaff.Suburb, replaceByPracnet);
                employee.Suburb = suburbValue;
                medinetDocstaff.Suburb = suburbValue;

                string surnameValue = DatabaseConnectionManagement.MixValue(employee.Surname, medinetDocstaff.SurName, replaceByPracnet);
                employee.Surname = surnameValue;
                medinetDocstaff.SurName = surnameValue;

                string titleValue = DatabaseConnectionManagement.MixValue(employee.Title, medinetDocstaff.Title, replaceByPracnet);
                employee.Title = titleValue;
                medinetDocstaff.Title = titleValue;

                string workPhoneValue = DatabaseConnectionManagement.MixValue(employee.WorkPhone, medinetDocstaff.WorkPhone, replaceByPracnet);
                employee.WorkPhone = workPhoneValue;
                medinetDocstaff.WorkPhone = workPhoneValue;

                string prescriberNumValue = DatabaseConnectionManagement.MixValue(employee.PrescriberNum, medinetDocstaff.PrescriberNum, replaceByPracnet);
                employee.PrescriberNum = prescriberNumValue;
                medinetDocstaff.PrescriberNum = prescriberNumValue;

                string qualificationsValue = DatabaseConnectionManagement.MixValue(employee.Qualifications, medinetDocstaff.Qualifications, replaceByPracnet);
                employee.Qualifications = qualificationsValue;
                medinetDocstaff.Qualifications = qualificationsValue;

                object listorderValue = DatabaseConnectionManagement.MixValue(employee.ListOrder, medinetDocstaff.ListOrder, replaceByPracnet);
                employee.ListOrder = (int?)listorderValue;
                medinetDocstaff.ListOrder = (int?)listorderValue;

                object isVocationallyRegistered = DatabaseConnectionManagement.MixValue(employee.IsVocationallyRegistered, medinetDocstaff.VocationalReg, replaceByPracnet);
                // Pracnet holds a plain bool and Medinet a bool?, so the one merged value is
                // unboxed differently for each side; the e-prescribing flag below works the same
                // way.
                employee.IsVocationallyRegistered = (bool)isVocationallyRegistered;
                medinetDocstaff.VocationalReg = (bool?)isVocationallyRegistered;

                object authNumValue = DatabaseConnectionManagement.MixValue(employee.AuthNum, medinetDocstaff.AuthNo, replaceByPracnet);
                employee.AuthNum = (int?)authNumValue;
                medinetDocstaff.AuthNo = (int?)authNumValue;

                object scriptNumValue = DatabaseConnectionManagement.MixValue(employee.ScriptNum, medinetDocstaff.ScriptNo, replaceByPracnet);
                employee.ScriptNum = (int?)scriptNumValue;
                medinetDocstaff.ScriptNo = (int?)scriptNumValue;

                string stateRegNumValue = DatabaseConnectionManagement.MixValue(employee.StateRegNum, medinetDocstaff.StateRegNo, replaceByPracnet);
                employee.StateRegNum = stateRegNumValue;
                medinetDocstaff.StateRegNo = stateRegNumValue;

                object sawcNumValue = DatabaseConnectionManagement.MixValue(employee.SAWCNum, medinetDocstaff.SAWCNo, replaceByPracnet);
                employee.SAWCNum = (int?)sawcNumValue;
                medinetDocstaff.SAWCNo = (int?)sawcNumValue;

                object groupIdValue = DatabaseConnectionManagement.MixValue(employee.GroupId, medinetDocstaff.GroupId, replaceByPracnet);
                employee.GroupId = (int?)groupIdValue;
                medinetDocstaff.GroupId = (int?)groupIdValue;

                string specialistValue = DatabaseConnectionManagement.MixValue(employee.Specialist, medinetDocstaff.Specialist, replaceByPracnet);
                employee.Specialist = specialistValue;
                medinetDocstaff.Specialist = specialistValue;

                object isEPrescribingEnable = DatabaseConnectionManagement.MixValue(employee.IsEPrescribingEnable, medinetDocstaff.EnableEPrescribing, replaceByPracnet);
                employee.IsEPrescribingEnable = (bool)isEPrescribingEnable;
                medinetDocstaff.EnableEPrescribing = (bool?)isEPrescribingEnable;

                string providerTypeCodeValue = DatabaseConnectionManagement.MixValue(employee.ProviderTypeCode, medinetDocstaff.ProviderTypeCode, replaceByPracnet);
                employee.ProviderTypeCode = providerTypeCodeValue;
                medinetDocstaff.ProviderTypeCode = providerTypeCodeValue;

                object clinicStaffValue = DatabaseConnectionManagement.MixValue(employee.ClinicStaff, medinetDocstaff.ClinicStaff, replaceByPracnet);
                employee.ClinicStaff = (bool?)clinicStaffValue;
                medinetDocstaff.ClinicStaff = (bool?)clinicStaffValue;

                #region NOT MAPPING
                // Staff type is mapped here by hand rather than through MixValue because the two
                // codes are inverted. A Pracnet Type of 0 becomes StaffType 1 and any other Type
                // becomes 0; in the other direction, StaffType 0 becomes Type 1 and any other
                // value becomes 0. For example, Type 0 on a record with no StaffType sets
                // StaffType to 1. When one side is empty, the other side fills it whatever
                // replaceByPracnet says; when both are empty, nothing changes.
                if (employee.Type.HasValue && !medinetDocstaff.StaffType.HasValue)
                {
                    medinetDocstaff.StaffType = employee.Type.Value == 0 ? (byte)1 : (byte)0;
                }
                else if (!employee.Type.HasValue && medinetDocstaff.StaffType.HasValue)
                {
                    employee.Type = medinetDocstaff.StaffType.Value == 0 ? (byte)1 : (byte)0;
                }
                else if (employee.Type.HasValue && medinetDocstaff.StaffType.HasValue)
                {
                    // The direction flag decides which side overwrites the other only when both
                    // sides already have a value.
                    if (replaceByPracnet)
                    {
                        medinetDocstaff.StaffType = employee.Type.Value == 0 ? (byte)1 : (byte)0;
                    }
                    else
                    {
                        employee.Type = medinetDocstaff.StaffType.Value == 0 ? (byte)1 : (byte)0;
                    }
                }
                #endregion

                #region DefaultLetterHead
                // Letterhead GUIDs differ between the databases, so the value is translated
                // through the linked letterhead entity. Pracnet's LetterHead.MedinetLetterHeadGuid
                // goes to Medinet, and Medinet's TLetterHead.PracnetLetterHeadGuid goes to
                // Pracnet. As with staff type, an empty side is filled from the other, and the
                // flag matters only when both are set. These lines dereference the navigation
                // property, so it must be available whenever the GUID on its side is set.
                if (employee.DefaultLetterHeadGUID.HasValue && !medinetDocstaff.DefaultLetterHeadGUID.HasValue)
                {
                    medinetDocstaff.DefaultLetterHeadGUID = employee.LetterHead.MedinetLetterHeadGuid;
                }
                else if (!employee.DefaultLetterHeadGUID.HasValue && medinetDocstaff.DefaultLetterHeadGUID.HasValue)
                {
                    employee.DefaultLetterHeadGUID = medinetDocstaff.TLetterHead.PracnetLetterHeadGuid;
                }
                else if (employee.DefaultLetterHeadGUID.HasValue && medinetDocstaff.DefaultLetterHeadGUID.HasValue)
                {
                    if (replaceByPracnet)
                    {
                        medinetDocstaff.DefaultLetterHeadGUID = employee.LetterHead.MedinetLetterHeadGuid;
                    }
                    else
                    {
                        employee.DefaultLetterHeadGUID = medinetDocstaff.TLetterHead.PracnetLetterHeadGuid;
                    }
                }

                #endregion

                #region Postal Address
                // When the merged flag says the postal address equals the residential one, both
                // sides' postal fields are copied from the already merged residential values and
                // are not merged on their own, so earlier postal values on either side are
                // replaced.
                if ((bool)isPAEqualsRA)
                {
                    employee.PostalAddress1 = residentialAdd1;
                    employee.PostalAddress2 = residentialAdd2;
                    employee.PostalPostcode = postcodeValue;
                    employee.PostalState = stateValue;
                    employee.PostalSuburb = suburbValue;
                    medinetDocstaff.MAddress1 = residentialAdd1;
                    medinetDocstaff.MAddress2 = residentialAdd2;
                    medinetDocstaff.MPostcode = postcodeValue;
                    medinetDocstaff.MState = stateValue;
                    medinetDocstaff.MSuburb = suburbValue;
                }
                else
                {
                    // Otherwise each postal field is merged on its own with the same MixValue rule
                    // as the residential fields.
                    string padd1Value = DatabaseConnectionManagement.MixValue(employee.PostalAddress1, medinetDocstaff.MAddress1, replaceByPracnet);
                    string padd2Value = DatabaseConnectionManagement.MixValue(employee.PostalAddress2, medinetDocstaff.MAddress2, replaceByPracnet);
                    string ppostCodeValue = DatabaseConnectionManagement.MixValue(employee.PostalPostcode, medinetDocstaff.MPostcode, replaceByPracnet);
                    string pstateValue = DatabaseConnectionManagement.MixValue(employee.PostalState, medinetDocstaff.MState, replaceByPracnet);
                    string psuburbValue = DatabaseConnectionManagement.MixValue(employee.PostalSuburb, medinetDocstaff.MSuburb, replaceByPracnet);

                    employee.PostalAddress1 = padd1Value;
                    employee.PostalAddress2 = padd2Value;
                    employee.PostalPostcode = ppostCodeValue;
                    employee.PostalState = pstateValue;
                    employee.PostalSuburb = psuburbValue;
                    medinetDocstaff.MAddress1 = padd1Value;
                    medinetDocstaff.MAddress2 = padd2Value;
                    medinetDocstaff.MPostcode = ppostCodeValue;
                    medinetDocstaff.MState = pstateValue;
                    medinetDocstaff.MSuburb = psuburbValue;
                }
                #endregion

                #region DeletedDate, DeletedGUID

                // Deletion state is not merged. The side chosen by replaceByPracnet overwrites
                // both fields on the other side, including with null, so a record deleted on only
                // one side ends up matching the chosen side.
                if (replaceByPracnet)
                {
                    medinetDocstaff.DeletedDate = employee.DeletedDate;
                    medinetDocstaff.DeletedGUID = employee.DeletedGUID;
                }
                else
                {
                    employee.DeletedDate = medinetDocstaff.DeletedDate;
                    employee.DeletedGUID = medinetDocstaff.DeletedGUID;
                }
                #endregion

                // Each record stores the other's GUID, so after the next save the two rows point
                // to each other in both databases.
                employee.MedinetContactGuid = medinetDocstaff.ContactGUID;
                medinetDocstaff.PracnetContactGuid = employee.GUID;

                // Saves both contexts only on every 102nd successful call. nCount starts at 0,
                // calls 1 to 101 raise it to 101, and call 102 sees 101 > 100, saves and resets
                // it. Changes made by the calls in between stay pending in the shared contexts and
                // are not written by this method until a later call reaches the threshold. Pracnet
                // is saved first, so if the Medinet save throws, the Pracnet changes are already
                // written.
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
            }
            catch (Exception ex)
            {                
                // Any failure, including one from SaveChanges, reaches the caller as an exception,
                // so false comes only from the missing-input and not-found cases above.
                throw ex;
            }       
            return true;
        }

        /// <summary>
        /// Sends one doctor/staff record to the other database through a stored procedure and
        /// stores, on the current side, the GUID that the procedure reports as the link. Returns
        /// true whenever no exception occurs, including when doctorStaff is null and nothing is
        /// sent.
        /// </summary>
        public bool UpdateDoctorStaffInfo(ILinkingDoctorStaff doctorStaff)
        {
            try
            {
                // The procedure fills this output parameter; it is placed as the last element of
                // the parameter array and read back afterwards for the new linked GUID.
                SqlParameter newExternalContactGuidOut = new SqlParameter("@NewExternalContactGUID", SqlDbType.UniqueIdentifier);
                newExternalContactGuidOut.Direction = ParameterDirection.Output;
                SqlParameter[] parameters = CreateLinkingParameters(doctorStaff, newExternalContactGuidOut);
                // CreateLinkingParameters returns null only for a null record, and in that case
                // nothing runs.
                if (parameters != null && parameters.Length > 0)
                {
                    // The procedure name matches the target system. When working with Pracnet, the
                    // record is written into Medinet by sp_UpdateMedinetDoctorStaff; otherwise it
                    // is written into Pracnet by sp_UpdatePracnetDoctorStaff.
                    string spName = "sp_UpdateMedinetDoctorStaff";
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                    {
                        spName = "sp_UpdatePracnetDoctorStaff";
                    }
                    // Both database helpers and the direction flag are passed on, so
                    // LinkingBusinessLayerHelper chooses the connection that runs the procedure;
                    // the output parameter is passed separately as well as inside the array.
                    LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet, spName,
                                                DatabaseConnectionManagement.PracnetDatabaseHelper, DatabaseConnectionManagement.MedinetDatabaseHelper, parameters, newExternalContactGuidOut);
                    
                    // Update external id
                    if (newExternalContactGuidOut.Value != null)
                    {
                        // A database NULL arrives as DBNull rather than null, and its ToString is
                        // empty, so TryParse fails and no link is written; only a value that
                        // parses as a GUID is used.
                        Guid retrievedGuid = Guid.Empty;
                        if (Guid.TryParse(newExternalContactGuidOut.Value.ToString().Trim(), out retrievedGuid))
                        {
                            string updateExternalIdQuery = string.Empty;
                            // The returned GUID belongs to the other system, so it is written on
                            // the current side: into Contacts.MedinetContactGuid when working with
                            // Pracnet, or into TContacts.PracnetContactGuid otherwise, matching
                            // the row by the record's own ContactGUID.
                            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                // string.Format renders both GUIDs in their default hyphenated
                                // form between the quotes of the query text.
                                updateExternalIdQuery = string.Format(UpdatePracnetExternalIdQuery, retrievedGuid, doctorStaff.ContactGUID);
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(updateExternalIdQuery);
                            }
                            else
                            {
                                updateExternalIdQuery = string.Format(UpdateMedinetExternalIdQuery, retrievedGuid, doctorStaff.ContactGUID);
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(updateExternalIdQuery);
                            }
                            // The in-memory record gets the new link as well, so the caller sees
                            // it without reloading.
                            doctorStaff.LinkedContactGUID = retrievedGuid;
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Errors from building the parameters, running the procedure or running the update
                // query reach the caller as exceptions.
                throw ex;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the full parameter array for the doctor/staff stored procedures from an
        /// ILinkingDoctorStaff and puts the caller's output parameter in the last slot. Returns
        /// null for a null record.
        /// </summary>
        private SqlParameter[] CreateLinkingParameters(ILinkingDoctorStaff linkingObj, SqlParameter newExternalContactGuidOut)
        {

            if (linkingObj == null)
            {
                return null;
            }
            // The array has 63 slots: indexes 0 to 61 hold input values and index 62 the output
            // GUID. Each index is assigned explicitly, so adding a parameter means growing this
            // size.
            SqlParameter[] parameters = new SqlParameter[63];
            // String values carry a third argument, such as 1 for LinkCode or 255 for the
            // addresses, which is passed to CreateSqlParameter along with the value; non-string
            // values leave it out.
            parameters[0] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1);
            parameters[1] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedContactGUID", linkingObj.LinkedContactGUID);
            parameters[2] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ABN", linkingObj.ABN, 20);
            parameters[3] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ACN", linkingObj.ACN, 20);
            parameters[4] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Address1", linkingObj.Address1, 255);
            parameters[5] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Address2", linkingObj.Address2, 255);
            parameters[6] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate);
            parameters[7] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID);
            parameters[8] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate);
            parameters[9] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID);
            // Some SQL names differ from the property they read: @DOB comes from ContactDOB,
            // @CreatedDate from RecordCreatedDate and, further down, @Surname from ContactSurname.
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
            // The postal fields are filled from the residential ones only when MASameAddress is
            // true and the process is working with Pracnet. Any other MASameAddress value, or
            // working with Medinet, sends the record's own postal fields. For example, with
            // MASameAddress true and Pracnet, @MPostcode receives Postcode.
            if (linkingObj.MASameAddress == true && DatabaseConnectionManagement.IsWorkingWithPracnet)
            {
                #region Residential Address for Postal Address Available
                parameters[29] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress1", linkingObj.Address1, 255);
                parameters[30] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress2", linkingObj.Address2, 255);
                parameters[31] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MPostcode", linkingObj.Postcode, 6);
                parameters[32] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MState", linkingObj.State, 50);
                parameters[33] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MSuburb", linkingObj.Suburb, 50);
                #endregion
            }
            else
            {
                parameters[29] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress1", linkingObj.MAddress1, 255);
                parameters[30] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MAddress2", linkingObj.MAddress2, 255);
                parameters[31] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MPostcode", linkingObj.MPostcode, 6);
                parameters[32] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MState", linkingObj.MState, 50);
                parameters[33] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@MSuburb", linkingObj.MSuburb, 50);
            }
            // The residential postcode, state and suburb are sent here as well, so in the
            // same-address case they appear twice: once under their own names and once as the
            // postal values.
            parameters[34] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Postcode", linkingObj.Postcode, 6);
            parameters[35] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PreferredName", linkingObj.PreferredName, 50);
            parameters[36] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ResidentialAddressType", linkingObj.ResidentialAddressType, 255);
            parameters[37] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@State", linkingObj.State, 50);
            parameters[38] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Suburb", linkingObj.Suburb, 50);
            parameters[39] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Surname", linkingObj.ContactSurname, 100);
            parameters[40] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Title", linkingObj.Title, 50);
            parameters[41] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate);
            parameters[42] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID);
            parameters[43] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@WorkPhone", linkingObj.WorkPhone, 50);
            parameters[44] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ContactGUID", linkingObj.ContactGUID);
            parameters[45] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@PrescriberNum", linkingObj.PrescriberNum, 255);
            parameters[46] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Qualifications", linkingObj.Qualifications, 255);
            parameters[47] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ListOrder", linkingObj.ListOrder);
            parameters[48] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsVocationallyRegistered", linkingObj.IsVocationallyRegistered);
            parameters[49] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@AuthNum", linkingObj.AuthNum);
            parameters[50] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ScriptNum", linkingObj.ScriptNum);
            parameters[51] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@StateRegNum", linkingObj.StateRegNum, 50);
            parameters[52] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@SAWCNum", linkingObj.SAWCNum);
            parameters[53] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@GroupId", linkingObj.GroupId);
            parameters[54] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@Specialist", linkingObj.Specialist, 255);
            // Contact type uses the same inversion as staff type in LinkDoctorStaffInfo: a
            // ContactType of 0 is sent as 1, and any other value, or no value, is sent as 0.
            parameters[55] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ContactType", linkingObj.ContactType.HasValue && linkingObj.ContactType.Value == 0 ? 1 : 0);
            parameters[56] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsEPrescribingEnable", linkingObj.IsEPrescribingEnable);
            parameters[57] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDefaultLetterHeadGUID", linkingObj.LinkedDefaultLetterHeadGUID);

            parameters[58] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@HPIINumber", linkingObj.HPIINumber, 16);
            parameters[59] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ProviderTypeCode", linkingObj.ProviderTypeCode, 5);
            parameters[60] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@DefaultItem", linkingObj.DefaultItem, 50);

            // @ClinicStaff is filled from EmpInternalProvider, not from a property named
            // ClinicStaff.
            parameters[61] = SqlStoreProcedureCommonMethods.CreateSqlParameter("@ClinicStaff", linkingObj.EmpInternalProvider);

            
            // This is the same SqlParameter object the caller holds, so the value the procedure
            // sets on it can be read from the caller's reference after the call.
            parameters[62] = newExternalContactGuidOut;
            return parameters;
        }

        #endregion
    }
}

/*
 * Links one immunisation record in the Pracnet database with its counterpart in the Medinet
 * clinical database, and pushes linked values from one database to the other. LinkImmunisationInfo
 * loads both records through the shared DatabaseConnectionManagement contexts and writes one
 * merged value into each pair of matching fields. It then reconciles the patient, provider and
 * information-provider references, stamps each record with the other's GUID, and saves both
 * contexts in batches counted by the static nCount. UpdateImmunisationInfo sends a linking object,
 * built by CreateLinkingParameters, to a stored procedure for the opposite database, and writes
 * the returned GUID back into the working side's table.
 */
namespace Talmevik.LinkingMedinetAdapterBusiness
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
    using Talmevik.LinkingMedinetAdapterContracts.Common;
    using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
    using Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic;
    using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
    using Talmevik.LinkingMedinetAdapterUtils;

    /// <summary>
    /// LinkingImmunisationBusiness
    /// </summary>
    public class LinkingImmunisationBusiness : ILinkingImmunisationBusiness
    {
        /// <summary>
        /// Filled by string.Format in UpdateImmunisationInfo when not working with Pracnet: {0} is
        /// the GUID returned by the stored procedure and {1} is the GUID of the Medinet record
        /// being updated.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery =
            @"UPDATE CN_IMMUNISATION SET PracnetImmunisationGuid = '{0}' WHERE IMMUNISATIONGUID='{1}'
";

        /// <summary>
        /// Filled by string.Format in UpdateImmunisationInfo when working with Pracnet: {0} is the
        /// GUID returned by the stored procedure and {1} is the GUID of the Pracnet record being
        /// updated.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery =
            @"UPDATE dbo.Immunisations SET MedinetImmunisationGuid='{0}' WHERE GUID='{1}'
";

        /// <summary>
        /// Counts successful LinkImmunisationInfo calls since the last batch save. Because it is
        /// public and static, every instance and every thread in the process shares it, so the
        /// batch boundary depends on all callers together.
        /// </summary>
        public static int nCount = 0;
        /// <summary>
        /// Returns false when either argument is null or either record is not found by GUID.
        /// Otherwise it edits the tracked entities in both contexts and returns true. Those edits
        /// reach the databases only at the next batch save, so changes made after the last save
        /// stay pending in the two contexts.
        /// </summary>
        public bool LinkImmunisationInfo(ILinkingImmunisation pracnetObj, ILinkingImmunisation medinetObj, bool replaceByPracnet)
        {
            if (pracnetObj == null || medinetObj == null)
            {
                return false;
            }

            try
            {
                // SingleOrDefault throws when more than one Pracnet row has this GUID, and that
                // exception leaves the method through the catch below.
                Immunisation pracnetImmunisation = DatabaseConnectionManagement.PracnetContext.Immunisations.SingleOrDefault(l => l.GUID == pracnetObj.GUID);

                if (pracnetImmunisation == null)
                {
                    return false;
                }

                // The Medinet record is matched on IMMUNISATIONGUID. Its PatientGUID, DoctorGUID
                // and ProviderGUID are compared against the Pracnet side further down.
                CN_IMMUNISATION medinetImmunisation = DatabaseConnectionManagement.MedinetClinicContext.CN_IMMUNISATION.SingleOrDefault(l => l.IMMUNISATIONGUID == medinetObj.GUID);
                if (medinetImmunisation == null)
                {
                    return false;
                }

                // MixValue receives the Pracnet value, the Medinet value and the replaceByPracnet
                // flag. Whatever it returns is written to both records, so each field pair ends up
                // identical. The blocks below repeat this pattern field by field.
                string tempString = DatabaseConnectionManagement.MixValue(pracnetImmunisation.VaccineName, medinetImmunisation.TYPE, replaceByPracnet);

                pracnetImmunisation.VaccineName = tempString;
                medinetImmunisation.TYPE = tempString;

                tempString = DatabaseConnectionManagement.MixValue(pracnetImmunisation.VaccineBatchNumber, medinetImmunisation.BATCH, replaceByPracnet);

                pracnetImmunisation.VaccineBatchNumber = tempString;
                medinetImmunisation.BATCH = tempString;

                // The result for the dose is cast to byte? before being stored in both VaccineDose
                // and SEQUENCE.
                var nullableByte = DatabaseConnectionManagement.MixValue(pracnetImmunisation.VaccineDose, medinetImmunisation.SEQUENCE, replaceByPracnet);

                pracnetImmunisation.VaccineDose = (byte?)nullableByte;
                medinetImmunisation.SEQUENCE = (byte?)nullableByte;

                tempString = DatabaseConnectionManagement.MixValue(pracnetImmunisation.ConsentProvider, medinetImmunisation.ConsentProvider, replaceByPracnet);

                pracnetImmunisation.ConsentProvider = tempString;
                medinetImmunisation.ConsentProvider = tempString;


                tempString = DatabaseConnectionManagement.MixValue(pracnetImmunisation.SiteCode, medinetImmunisation.SITE_CODE, replaceByPracnet);

                pracnetImmunisation.SiteCode = tempString;
                medinetImmunisation.SITE_CODE = tempString;

                tempString = DatabaseConnectionManagement.MixValue(pracnetImmunisation.Note, medinetImmunisation.COMMENT, replaceByPracnet);

                pracnetImmunisation.Note = tempString;
                medinetImmunisation.COMMENT = tempString;

                tempString = DatabaseConnectionManagement.MixValue(pracnetImmunisation.VaccineCode, medinetImmunisation.HIC_CODE, replaceByPracnet);

                pracnetImmunisation.VaccineCode = tempString;
                medinetImmunisation.HIC_CODE = tempString;

                // nullableValue is reused for the date below, and each result is cast to its
                // target nullable type before it is assigned.
                var nullableValue = DatabaseConnectionManagement.MixValue(pracnetImmunisation.IsGivenHere, medinetImmunisation.GIVEN_HERE, replaceByPracnet);

                pracnetImmunisation.IsGivenHere = (bool?)nullableValue;
                medinetImmunisation.GIVEN_HERE = (bool?)nullableValue;

                nullableValue = DatabaseConnectionManagement.MixValue(pracnetImmunisation.DateOfImmunisation, medinetImmunisation.DATETIME, replaceByPracnet);

                pracnetImmunisation.DateOfImmunisation = (DateTime?)nullableValue;
                medinetImmunisation.DATETIME = (DateTime?)nullableValue;



                #region Patient Link

                // A missing or Guid.Empty Medinet patient reference is always filled from the
                // Pracnet patient's MedinetContactGuid, whatever replaceByPracnet says.
                if (medinetImmunisation.PatientGUID == null || medinetImmunisation.PatientGUID.Value == System.Guid.Empty)
                {
                    medinetImmunisation.PatientGUID = pracnetImmunisation.Patient.MedinetContactGuid;
                }
                else if (replaceByPracnet)
                {
                    medinetImmunisation.PatientGUID = pracnetImmunisation.Patient.MedinetContactGuid;
                }
                else
                {
                    // When the Medinet side is kept, the Medinet patient is found by contact GUID.
                    // If that patient carries a Pracnet contact GUID, the Pracnet record is
                    // repointed to that patient.
                    Talmevik.LinkingMedinetAdapterCore.Domains.Medinet.TPatient patient = DatabaseConnectionManagement.MedinetContext.TContacts.OfType<Talmevik.LinkingMedinetAdapterCore.Domains.Medinet.TPatient>().SingleOrDefault(c => c.ContactGUID == medinetImmunisation.PatientGUID);
                    if (patient != null && patient.PracnetContactGuid.HasValue)
                    {
                        pracnetImmunisation.PatientGUID = patient.PracnetContactGuid.Value;
                    }
                    else
                    {
                        // This is the fallback when the Medinet patient is missing or unlinked:
                        // the Pracnet side wins even though replaceByPracnet is false.
                        medinetImmunisation.PatientGUID = pracnetImmunisation.Patient.MedinetContactGuid;
                    }
                }

                #endregion


                #region Provider link

                // There are four cases, depending on which side has a provider. Only Pracnet: copy
                // the provider employee's Medinet contact GUID to Medinet. Only Medinet: map back
                // through TLocations. Both: replaceByPracnet decides. Neither: nothing changes.
                if (pracnetImmunisation.ProviderGUID.HasValue && !medinetImmunisation.DoctorGUID.HasValue)
                {
                    medinetImmunisation.DoctorGUID = pracnetImmunisation.ProviderBusinessAddress.Employee.MedinetContactGuid;
                }
                else if (!pracnetImmunisation.ProviderGUID.HasValue && medinetImmunisation.DoctorGUID.HasValue)
                {
                    // The Medinet doctor GUID is matched against DocStaffGUID.
                    // PracnetDoctorLocationGuid is assigned as it is, so this can also set
                    // ProviderGUID to null.
                    Talmevik.LinkingMedinetAdapterCore.Domains.Medinet.TLocation loc = DatabaseConnectionManagement.MedinetContext.TLocations.FirstOrDefault(l => l.DocStaffGUID == medinetImmunisation.DoctorGUID.Value);
                    if (loc != null)
                    {
                        pracnetImmunisation.ProviderGUID = loc.PracnetDoctorLocationGuid;
                    }
                }
                else if (pracnetImmunisation.ProviderGUID.HasValue && medinetImmunisation.DoctorGUID.HasValue)
                { 
                    if (replaceByPracnet)
                    {
                        medinetImmunisation.DoctorGUID = pracnetImmunisation.ProviderBusinessAddress.Employee.MedinetContactGuid;
                    }
                    else
                    {
                        // This lookup is the same as the Medinet-only case. Here, though, finding
                        // no location triggers the overwrite below instead of leaving both sides
                        // unchanged.
                        Talmevik.LinkingMedinetAdapterCore.Domains.Medinet.TLocation loc = DatabaseConnectionManagement.MedinetContext.TLocations.FirstOrDefault(l => l.DocStaffGUID == medinetImmunisation.DoctorGUID.Value);
                        if (loc != null)
                        {
                            pracnetImmunisation.ProviderGUID = loc.PracnetDoctorLocationGuid;
                        }
                        else
                        {
                            // No location matches the Medinet doctor, so the Medinet doctor is
                            // overwritten from the Pracnet provider.
                            medinetImmunisation.DoctorGUID = pracnetImmunisation.ProviderBusinessAddress.Employee.MedinetContactGuid;
                        }
                    }
                }

                #endregion

                #region Informtation Provider link

                // The information provider follows the same four-case scheme. The difference is
                // that the Medinet ProviderGUID is matched against LocationGUID, and only a
                // non-null PracnetDoctorLocationGuid is copied back.
                if (medinetImmunisation.ProviderGUID == null && pracnetImmunisation.InformationProviderBusinessAddress != null)
                {
                    medinetImmunisation.ProviderGUID = pracnetImmunisation.InformationProviderBusinessAddress.MedinetDoctorLocationGuid;
                }
                else if (medinetImmunisation.ProviderGUID != null && pracnetImmunisation.InformationProviderBusinessAddress == null)
                {
                    // If no location matches, or the location has no Pracnet GUID, both sides are
                    // left as they are in this case.
                    var loc = DatabaseConnectionManagement.MedinetContext.TLocations.FirstOrDefault(l => l.LocationGUID == medinetImmunisation.ProviderGUID.Value);
                    if (loc != null && loc.PracnetDoctorLocationGuid.HasValue)
                    {
                        pracnetImmunisation.InformationProviderGUID = loc.PracnetDoctorLocationGuid.Value;
                    }
                }
                else if (medinetImmunisation.ProviderGUID != null && pracnetImmunisation.InformationProviderBusinessAddress != null)
                {
                    if (replaceByPracnet)
                    {
                        medinetImmunisation.ProviderGUID = pracnetImmunisation.InformationProviderBusinessAddress.MedinetDoctorLocationGuid;
                    }
                    else
                    {
                        var loc = DatabaseConnectionManagement.MedinetContext.TLocations.FirstOrDefault(l => l.LocationGUID == medinetImmunisation.ProviderGUID.Value);
                        if (loc != null && loc.PracnetDoctorLocationGuid.HasValue)
                        {
                            pracnetImmunisation.InformationProviderGUID = loc.PracnetDoctorLocationGuid.Value;
                        }
                        else
                        {
                            // No usable location was found, so the Pracnet information provider
                            // overwrites the Medinet one.
                            medinetImmunisation.ProviderGUID = pracnetImmunisation.InformationProviderBusinessAddress.MedinetDoctorLocationGuid;
                        }
                    }
                }

                #endregion

                // Each record stores the other's GUID, so the pairing is held on both sides once
                // the contexts are saved.
                pracnetImmunisation.MedinetImmunisationGuid = medinetImmunisation.IMMUNISATIONGUID;
                medinetImmunisation.PracnetImmunisationGuid = pracnetImmunisation.GUID;

                // Trace: nCount starts at 0 and is incremented on calls 1 to 101, reaching 101.
                // Call 102 sees 101 > 100, saves Pracnet and then Medinet, and resets nCount to 0,
                // so every 102nd successful call saves. If the Medinet save throws after the
                // Pracnet save succeeds, nCount is not reset.
                if (nCount > 100)
                {
                    DatabaseConnectionManagement.PracnetContext.SaveChanges();
                    DatabaseConnectionManagement.MedinetClinicContext.SaveChanges();
                    nCount = 0;
                }
                else
                {
                    nCount++;
                }

                return true;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }


        /// <summary>
        /// Returns true whenever no exception occurs. That includes a null immunisation, for which
        /// no parameters are built and nothing is sent.
        /// </summary>
        public bool UpdateImmunisationInfo(ILinkingImmunisation immunisation)
        {
            try
            {
                // The output parameter is held in a local and also placed last in the parameter
                // array, so its Value can be read here after the procedure has run.
                SqlParameter newLinkedObjectGuidOut = new SqlParameter("@NewLinkedObjectGUID", SqlDbType.UniqueIdentifier);
                newLinkedObjectGuidOut.Direction = ParameterDirection.Output;

                var parameters = this.CreateLinkingParameters(immunisation, newLinkedObjectGuidOut);

                if (parameters != null && parameters.Length > 0)
                {
                    // The record is pushed to the opposite database. Working with Pracnet runs the
                    // Medinet update procedure, otherwise the Pracnet one is used.
                    string procName = "sp_UpdateMedinetImmunisation";
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                    {
                        procName = "sp_UpdatePracnetImmunisation";
                    }

                    // Both database helpers are passed in, and the IsWorkingWithPracnet flag goes
                    // with them to select which one runs the procedure.
                    LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet, 
                                                                           procName, 
                                                                           DatabaseConnectionManagement.PracnetDatabaseHelper,
                                                                           DatabaseConnectionManagement.MedinetClinicalDatabaseHelper, 
                                                                           parameters, 
                                                                           newLinkedObjectGuidOut);

                    // A SQL NULL output arrives as DBNull.Value, whose text is empty. TryParse
                    // then fails and no write-back happens.
                    if (newLinkedObjectGuidOut.Value != null)
                    {
                        System.Guid newGuid = System.Guid.Empty;
                        if (System.Guid.TryParse(newLinkedObjectGuidOut.Value.ToString().Trim(), out newGuid))
                        {
                            string query = string.Empty;

                            // Example: when working with Pracnet,
                            // dbo.Immunisations.MedinetImmunisationGuid is set to the returned
                            // GUID on the row whose GUID equals immunisation.GUID.
                            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                query = string.Format(UpdatePracnetExternalIdQuery, newGuid, immunisation.GUID);
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                            }
                            else
                            {
                                query = string.Format(UpdateMedinetExternalIdQuery, newGuid, immunisation.GUID);
                                DatabaseConnectionManagement.MedinetClinicalDatabaseHelper.ExecNonQuery(query);
                            }

                            // The in-memory object gets the same link GUID, so the caller sees it
                            // without re-reading the row.
                            immunisation.LinkedImmunisationGuid = newGuid;
                            
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Returns null only for a null object; otherwise it always returns a 23-element array,
        /// ending with the caller's output parameter.
        /// </summary>
        private SqlParameter[] CreateLinkingParameters(ILinkingImmunisation linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            if (linkingObj == null)
            {
                return null;
            }

            // The parameter names must match those declared by both update procedures, because the
            // same array is sent to either one. The extra numeric argument on the text fields is
            // passed through to CreateSqlParameter unchanged.
            SqlParameter[] parameters = new SqlParameter[] { SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode , 1),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedImmunisationGuid", linkingObj.LinkedImmunisationGuid),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@VaccineName", linkingObj.LinkedVaccineName, 50),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@Batch", linkingObj.LinkedBatch, 20),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@Sequence", linkingObj.LinkedSequence),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@ConsentProvider", linkingObj.ConsentProvider , 60),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@SiteCode", linkingObj.SiteCode , 2),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@Comment", linkingObj.LinkedComment , int.MaxValue),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@VaccineCode", linkingObj.VaccineCode , 10),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedPatientGUID", linkingObj.LinkedPatientGUID),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDoctorGUID", linkingObj.LinkedDoctorGUID),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedServiceDoctorGUID", linkingObj.LinkedServiceDoctorGUID),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsGivenHere", linkingObj.IsGivenHere),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@DateOfImmunisation", linkingObj.DateOfImmunisation),
                                                             SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedVaccinatorGUID", linkingObj.LinkedVaccinatorGUID),
                                                             newLinkedObjectGuidOut,
                                                            };
            return parameters;
        }
    }
}

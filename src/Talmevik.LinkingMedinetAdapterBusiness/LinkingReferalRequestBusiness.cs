/*
 * Keeps referral requests in the Pracnet and Medinet databases linked to each other.
 * LinkReferralRequestInfo pairs two existing records through the data contexts held by
 * DatabaseConnectionManagement, writes the merged field values and each other's GUIDs to both, and
 * saves in batches. The UpdateReferalRequestInfo overloads instead push records to the other
 * database through a stored procedure. They then write the GUID that procedure returns back onto
 * the source record with a plain SQL update. The referral period text is rewritten between the two
 * databases' forms on the way, and all methods depend on the static connections and the
 * IsWorkingWithPracnet flag in DatabaseConnectionManagement.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore;
using Talmevik.LinkingMedinetAdapterUtils;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// Has no instance state of its own, so separate instances share everything through nCount and
    /// the static DatabaseConnectionManagement members.
    /// </summary>
    public class LinkingReferalRequestBusiness : ILinkingReferalRequestBusiness
    {
        /// <summary>
        /// Static, so it is shared by every instance and thread. It counts the successful
        /// LinkReferralRequestInfo calls since both contexts were last saved.
        /// </summary>
        public static int nCount = 0;
        #region Constants and Data member
        private const string UpdatePracnetExternalIdQuery = "UPDATE [ReferralRequests] SET [MedinetRefRequestGuid]='{0}' WHERE GUID='{1}'";
        /// <summary>
        /// The mirror of the Pracnet query, used when the Pracnet procedure ran instead. It stores
        /// the Pracnet GUID on the Medinet row whose ReferGUID is the source record's GUID.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = "UPDATE [TReferralDetails] SET [PracnetRefRequestGuid]='{0}' WHERE ReferGUID='{1}'";
        #endregion

        #region ILinkingReferalRequestBusiness
        /// <summary>
        /// Link to exist record (update).
        /// </summary>
        /// <param name="pracnetObj"></param>
        /// <param name="medinetObj"></param>
        /// <returns></returns>
        public bool LinkReferralRequestInfo(ILinkingReferalRequest pracnetObj, ILinkingReferalRequest medinetObj, bool replaceByPracnet)
        {
            // Null input returns false before any database is touched. Every false result in this
            // method comes from one of these early checks; exceptions are rethrown instead.
            if (pracnetObj == null || medinetObj == null)
            {
                return false;
            }

            try
            {
                // SingleOrDefault returns null when no row matches, which is handled below, but it
                // throws if two rows share the GUID.
                var pracnetRefDb = DatabaseConnectionManagement.PracnetContext.ReferralRequests.SingleOrDefault(l => l.GUID == pracnetObj.RefRequestGUID);
                if (pracnetRefDb == null)
                {
                    return false;
                }
                // The Medinet row is looked up only after the Pracnet row is found. A missing row
                // on either side ends the method with nothing changed.
                var medinetRefDb = DatabaseConnectionManagement.MedinetContext.TReferralDetails.SingleOrDefault(l => l.ReferGUID == medinetObj.RefRequestGUID);
                if (medinetRefDb == null)
                {
                    return false;
                }
                // The side chosen by replaceByPracnet must already have its patient linked to the
                // other database. The patient link below reads that GUID with .Value, so without
                // this check it would throw after half the fields had been changed.
                if (replaceByPracnet ? !pracnetRefDb.Patient.MedinetContactGuid.HasValue : !medinetRefDb.TPatient.PracnetContactGuid.HasValue)
                {
                    return false;
                }

                // MixValue gets both sides' values plus the replaceByPracnet flag, and its single
                // result is written to both rows. The period is then rewritten into each side's
                // text form; for example "12 months" becomes "12" for Pracnet and "12 mths" for
                // Medinet.
                var refPeriod = DatabaseConnectionManagement.MixValue(pracnetRefDb.ReferralPeriod, medinetRefDb.ReferralPeriod, replaceByPracnet);
                pracnetRefDb.ReferralPeriod = GetReferralPeriod(refPeriod);
                medinetRefDb.ReferralPeriod = GetReferralPeriod(refPeriod, false);
                // The result is cast to bool? and read with .Value, so both rows end up with the
                // same non-null flag.
                var isDefault = DatabaseConnectionManagement.MixValue(pracnetRefDb.IsDefault, medinetRefDb.DefaultUse, replaceByPracnet) as bool?;
                pracnetRefDb.IsDefault = isDefault.Value;
                medinetRefDb.DefaultUse = isDefault.Value;
                // FirstVisit and IsGP come from the passed-in objects, not from the loaded rows.
                // The first-visit date may stay null on both sides.
                var firstVisit = DatabaseConnectionManagement.MixValue(pracnetObj.FirstVisit, medinetObj.FirstVisit, replaceByPracnet) as DateTime?;
                pracnetRefDb.FirstVisitDate = firstVisit;
                medinetRefDb.FirstVisit = firstVisit;
                var isGP = DatabaseConnectionManagement.MixValue(pracnetObj.IsGP, medinetObj.IsGP, replaceByPracnet) as bool?;
                pracnetRefDb.IsGP = isGP.Value;
                medinetRefDb.IsGP = isGP.Value;

                //Link patient contact
                if (replaceByPracnet)
                {
                    // Each row's patient is pointed at the other database's copy, using the
                    // contact GUID already checked to exist.
                    medinetRefDb.PatientGUID = pracnetRefDb.Patient.MedinetContactGuid.Value;
                }
                else
                {
                    pracnetRefDb.PatientGUID = medinetRefDb.TPatient.PracnetContactGuid.Value;
                }

                //Link ReferringContact
                if (pracnetRefDb.ReferringProviderGUID != null && medinetRefDb.ReferDocGUID == null)
                {
                    // Only Pracnet has a referring provider here, so Medinet takes that provider's
                    // Medinet contact GUID. When neither side has one, none of these branches runs
                    // and both stay null.
                    medinetRefDb.ReferDocGUID = pracnetRefDb.ReferringRequestingProvider.MedinetContactGuid;
                }
                else if (pracnetRefDb.ReferringProviderGUID == null && medinetRefDb.ReferDocGUID != null)
                {
                    // Only Medinet has a referring doctor, so Pracnet takes that doctor's Pracnet
                    // contact GUID, whatever replaceByPracnet says.
                    pracnetRefDb.ReferringProviderGUID = medinetRefDb.TRefDoc.PracnetContactGuid;
                }
                else if (pracnetRefDb.ReferringProviderGUID != null && medinetRefDb.ReferDocGUID != null)
                {
                    // Both sides have a referrer, so replaceByPracnet decides which one is copied
                    // across.
                    if (replaceByPracnet)
                    {
                        medinetRefDb.ReferDocGUID = pracnetRefDb.ReferringRequestingProvider.MedinetContactGuid;
                    }
                    else
                    {
                        pracnetRefDb.ReferringProviderGUID = medinetRefDb.TRefDoc.PracnetContactGuid;
                    }
                }

                //Update deletedDate & deleteGuid from Medinet to Pracnet or Pracnet to Medinet.
                if (replaceByPracnet)
                {
                    // Deletion state follows the winning side, so a record deleted on one side is
                    // also marked deleted on the other, and a deletion can also be cleared this
                    // way.
                    medinetRefDb.DeletedDate = pracnetRefDb.DeletedDate;
                    medinetRefDb.DeletedGuid = pracnetRefDb.DeletedGuid;
                }
                else
                {
                    pracnetRefDb.DeletedDate = medinetRefDb.DeletedDate;
                    pracnetRefDb.DeletedGuid = medinetRefDb.DeletedGuid;
                }

                //Assign External id
                pracnetRefDb.MedinetRefRequestGuid = medinetRefDb.ReferGUID;
                // Each row stores the other's GUID, which is what marks the pair as linked.
                medinetRefDb.PracnetRefRequestGuid = pracnetRefDb.GUID;

                // Changes stay pending in both contexts until the counter passes 100. Starting
                // from 0, calls 1 to 101 only increment it and call 102 saves and resets, so the
                // last few links stay unsaved until a later call crosses the threshold.
                if (nCount > 100)
                {
                    // Pracnet is saved before Medinet; if the Medinet save throws, the Pracnet
                    // changes are already stored and the counter is not reset.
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
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Insert/Update referral request.
        /// </summary>
        /// <param name="referalRequest"></param>
        /// <returns></returns>
        public bool UpdateReferalRequestInfo(ILinkingReferalRequest referalRequest)
        {
            // The output parameter is created here so that its Value can be read back after the
            // procedure runs.
            if (referalRequest == null)
            {
                return false;
            }

            try
            {
                SqlParameter externalGuidOut = new SqlParameter("@NewLinkedRefRequestGUID", System.Data.SqlDbType.UniqueIdentifier);
                externalGuidOut.Direction = System.Data.ParameterDirection.Output;
                // CreateLinkingParameters returns null only for a null object, which was already
                // ruled out, so the following branch runs for every non-null request.
                SqlParameter[] parameters = CreateLinkingParameters(referalRequest, externalGuidOut);
                if (parameters != null && parameters.Length > 0)
                {
                    string procedureName = "sp_UpdateMedinetReferalRequest";
                    // When working with Pracnet, the Medinet procedure is run on the Medinet
                    // database, and otherwise the Pracnet procedure is run on the Pracnet
                    // database.
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                    {
                        procedureName = "sp_UpdatePracnetReferalRequest";
                    }
                    UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet,
                                          procedureName,
                                          DatabaseConnectionManagement.PracnetDatabaseHelper,
                                          DatabaseConnectionManagement.MedinetDatabaseHelper,
                                          parameters,
                                          externalGuidOut);
                    // A NULL output comes back as DBNull rather than null. Its text is empty, so
                    // TryParse fails and no link is written.
                    if (externalGuidOut.Value != null)
                    {
                        Guid externalId = Guid.Empty;
                        // The returned GUID is stored on the source record, so later calls send it
                        // as @LinkedRefRequestGUID.
                        if (Guid.TryParse(externalGuidOut.Value.ToString().Trim(), out externalId))
                        {
                            string query = string.Empty;
                            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                query = string.Format(UpdatePracnetExternalIdQuery, externalId, referalRequest.RefRequestGUID);
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                            }
                            else
                            {
                                query = string.Format(UpdateMedinetExternalIdQuery, externalId, referalRequest.RefRequestGUID);
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(query);
                            }

                            // The caller's object is updated too, so the check below and any
                            // caller see the new link.
                            referalRequest.LinkedRefRequestGUID = externalId;
                        }
                    }

                    // After a deleted Pracnet record has been sent, its link to Medinet is
                    // cleared. This runs whether or not the GUID was refreshed just above, as long
                    // as some linked GUID is set.
                    if (DatabaseConnectionManagement.IsWorkingWithPracnet
                        && referalRequest.DeletedDate != null
                        && referalRequest.LinkedRefRequestGUID != null)
                    {
                        // The GUID is concatenated straight into the SQL text.
                        string query = "UPDATE dbo.ReferralRequests SET MedinetRefRequestGuid= NULL WHERE GUID='" + referalRequest.RefRequestGUID + "'";
                        DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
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
        /// Insert/Update referral request.
        /// </summary>
        /// <param name="referalRequests"></param>
        /// <returns></returns>
        public bool UpdateReferalRequestInfo(IList<ILinkingReferalRequest> referalRequests)
        {
            // An empty list returns false here, just as null does.
            if (referalRequests == null || !referalRequests.Any())
            {
                return false;
            }

            try
            {
                // Collects the linked Medinet GUIDs of deleted Pracnet records as a quoted,
                // comma-separated list, for example 'a','b' for two records. These records skip
                // the procedure and are handled in bulk after the loop.
                string refIDdeletedString = string.Empty;
                if (referalRequests != null && referalRequests.Any())
                {
                    foreach (var referal in referalRequests)
                    {
                        // This applies only when working with Pracnet. When working with Medinet,
                        // deleted records go through the procedure like all others.
                        if (referal.DeletedDate != null && referal.LinkedRefRequestGUID != null && DatabaseConnectionManagement.IsWorkingWithPracnet)
                        {
                            if (!string.IsNullOrEmpty(refIDdeletedString))
                                refIDdeletedString += ",";
                            refIDdeletedString += "'" + referal.LinkedRefRequestGUID.Value.ToString() + "'";
                            continue;
                        }
                        // A new output parameter is made for each record, because a SqlParameter
                        // cannot belong to two parameter collections at once.
                        SqlParameter externalGuidOut = new SqlParameter("@NewLinkedRefRequestGUID", System.Data.SqlDbType.UniqueIdentifier);
                        externalGuidOut.Direction = System.Data.ParameterDirection.Output;
                        SqlParameter[] parameters = CreateLinkingParameters(referal, externalGuidOut);
                        if (parameters != null && parameters.Length > 0)
                        {
                            string procedureName = "sp_UpdateMedinetReferalRequest";
                            if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                procedureName = "sp_UpdatePracnetReferalRequest";
                            }
                            // Same per-record path as the single-record overload, minus its step
                            // that clears the link of a deleted record; here such records were
                            // diverted above.
                            UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet,
                                                  procedureName,
                                                  DatabaseConnectionManagement.PracnetDatabaseHelper,
                                                  DatabaseConnectionManagement.MedinetDatabaseHelper,
                                                  parameters,
                                                  externalGuidOut);
                            if (externalGuidOut.Value != null)
                            {
                                Guid externalId = Guid.Empty;
                                if (Guid.TryParse(externalGuidOut.Value.ToString().Trim(), out externalId))
                                {
                                    string query = string.Empty;
                                    if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                                    {
                                        query = string.Format(UpdatePracnetExternalIdQuery, externalId, referal.RefRequestGUID);
                                        DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                                    }
                                    else
                                    {
                                        query = string.Format(UpdateMedinetExternalIdQuery, externalId, referal.RefRequestGUID);
                                        DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(query);
                                    }

                                    referal.LinkedRefRequestGUID = externalId;
                                }
                            }
                        }
                    }
                }

                // Runs once after the loop. The collected Medinet rows are deleted outright, then
                // every Pracnet row that pointed at one of them has its link cleared.
                if (DatabaseConnectionManagement.IsWorkingWithPracnet && !string.IsNullOrEmpty(refIDdeletedString))
                {
                    string query_medinet = "DELETE dbo.TReferralDetails WHERE ReferGUID IN (" + refIDdeletedString + ")";
                    DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(query_medinet);

                    string query_pracnet = "UPDATE dbo.ReferralRequests SET MedinetRefRequestGuid= NULL WHERE MedinetRefRequestGuid IS NOT NULL AND MedinetRefRequestGuid IN (" + refIDdeletedString + ")";
                    DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query_pracnet);
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Utils methods

        /// <summary>
        /// Returns null only for null input; otherwise it returns all 17 parameters, sixteen inputs
        /// plus the output parameter passed in, so the Length checks in the callers always pass.
        /// </summary>
        private SqlParameter[] CreateLinkingParameters(ILinkingReferalRequest linkingObj, SqlParameter externalGuidOut)
        {
            if (linkingObj == null)
            {
                return null;
            }

            return new[]{                             
                            SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),                            
                            SqlStoreProcedureCommonMethods.CreateSqlParameter("@RefRequestGUID", linkingObj.RefRequestGUID),                            
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedRefRequestGUID", linkingObj.LinkedRefRequestGUID),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@ReferralDate", linkingObj.ReferralDate),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@ReferralPeriod", GetLinkedReferralPeriod(linkingObj.ReferralPeriod), 20),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@DefaultUse", linkingObj.DefaultUse),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@FirstVisit", linkingObj.FirstVisit),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedPatientGUID", linkingObj.LinkedPatientGUID),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedReferDocGUID", linkingObj.LinkedReferDocGUID),                            
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate",  linkingObj.UpdatedDate),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
							SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsGP", linkingObj.IsGP),
                            externalGuidOut
                      };
        }

        /// <summary>
        /// Rewrites a period for the database the procedure will write to. When working with
        /// Pracnet the target is Medinet, for example "6 months" or "6" becomes "6 mths". Otherwise
        /// the target is Pracnet, for example "2 years" becomes "24".
        /// </summary>
        private string GetLinkedReferralPeriod(string currentReferralPeriod)
        {
            // Null stays null, but any unmatched or unsupported value comes back as an empty
            // string, so the two cases reach the procedure as different values.
            if (currentReferralPeriod == null)
            {
                return null;
            }

            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
            {
                // The month forms are compared without regard to case, while the digit forms need
                // an exact match.
                if (currentReferralPeriod.Equals("3 months", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("3"))
                {
                    return "3 mths";
                }
                else if (currentReferralPeriod.Equals("6 months", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("6"))
                {
                    return "6 mths";
                }
                else if (currentReferralPeriod.Equals("12 months", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("12"))
                {
                    return "12 mths";
                }
                else if (currentReferralPeriod.Equals("18 months", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("18"))
                {
                    return "";// NOT SUPPORT FOR PRACNET.
                }
                else if (currentReferralPeriod.Equals("24 months", StringComparison.OrdinalIgnoreCase) || currentReferralPeriod.Equals("24"))
                {
                    return "2 years";
                }
                else if (currentReferralPeriod.Equals("Indefinite", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("I", StringComparison.OrdinalIgnoreCase))
                {
                    return "Indefinite";
                }
                return ""; // NOT SUPPORT FOR PRACNET. => NULL
            }

            // The Pracnet-bound branch. It accepts the "mths"/"years" forms plus bare numbers, and
            // "Indefinite" or "I" in any case becomes lowercase "i".
            if (currentReferralPeriod.Equals("3 mths", StringComparison.OrdinalIgnoreCase)
                || currentReferralPeriod.Equals("3"))
            {
                return "3";
            }
            else if (currentReferralPeriod.Equals("6 mths", StringComparison.OrdinalIgnoreCase) || currentReferralPeriod.Equals("6"))
            {
                return "6";
            }
            else if (currentReferralPeriod.Equals("9 mths", StringComparison.OrdinalIgnoreCase) || currentReferralPeriod.Equals("9"))
            {
                return "";// NOT SUPPORT FOR MEDINET.
            }
            else if (currentReferralPeriod.Equals("12 mths", StringComparison.OrdinalIgnoreCase) || currentReferralPeriod.Equals("12"))
            {
                return "12";
            }
            else if (currentReferralPeriod.Equals("2 years", StringComparison.OrdinalIgnoreCase)
                   || currentReferralPeriod.Equals("24")
                   || currentReferralPeriod.Equals("24 mths"))
            {
                return "24";
            }
            else if (currentReferralPeriod.Equals("5 years", StringComparison.OrdinalIgnoreCase))
            {
                return ""; // NOT SUPPORT FOR MEDINET => NULL
            }
            else if (currentReferralPeriod.Equals("Indefinite", StringComparison.OrdinalIgnoreCase)
                || currentReferralPeriod.Equals("I", StringComparison.OrdinalIgnoreCase))
            {
                return "i";
            }
            return "";
        }

        /// <summary>
        /// Like GetLinkedReferralPeriod, but the target is named by the isPracnet argument rather
        /// than by the global flag. It also accepts both the "months" and "mths" spellings, since
        /// the value given to it by LinkReferralRequestInfo may come from either side.
        /// </summary>
        private string GetReferralPeriod(string currentReferralPeriod, bool isPracnet = true)
        {
            if (currentReferralPeriod == null)
            {
                return null;
            }

            // The isPracnet false branch produces the text written to the Medinet row, for example
            // "3", "3 months" or "3 mths" all become "3 mths".
            if (!isPracnet)
            {
                if (currentReferralPeriod.Equals("3 months", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("3 mths", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("3"))
                {
                    return "3 mths";
                }
                else if (currentReferralPeriod.Equals("6 months", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("6 mths", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("6"))
                {
                    return "6 mths";
                }
                else if (currentReferralPeriod.Equals("12 months", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("12 mths", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("12"))
                {
                    return "12 mths";
                }
                else if (currentReferralPeriod.Equals("18 months", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("18"))
                {
                    return "";// NOT SUPPORT FOR PRACNET.
                }
                else if (currentReferralPeriod.Equals("24 months", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("2 years", StringComparison.OrdinalIgnoreCase) || currentReferralPeriod.Equals("24"))
                {
                    return "2 years";
                }
                else if (currentReferralPeriod.Equals("Indefinite", StringComparison.OrdinalIgnoreCase)
                    || currentReferralPeriod.Equals("I", StringComparison.OrdinalIgnoreCase))
                {
                    return "Indefinite";
                }
                return ""; // NOT SUPPORT FOR PRACNET. => NULL
            }

            // The default branch produces the text written to the Pracnet row, for example "12
            // months" becomes "12" and "Indefinite" becomes "i".
            if (currentReferralPeriod.Equals("3 mths", StringComparison.OrdinalIgnoreCase)
                || currentReferralPeriod.Equals("3 months", StringComparison.OrdinalIgnoreCase)
                || currentReferralPeriod.Equals("3"))
            {
                return "3";
            }
            else if (currentReferralPeriod.Equals("6 mths", StringComparison.OrdinalIgnoreCase) ||
                     currentReferralPeriod.Equals("6 months", StringComparison.OrdinalIgnoreCase) ||
                     currentReferralPeriod.Equals("6"))
            {
                return "6";
            }
            else if (currentReferralPeriod.Equals("9 mths", StringComparison.OrdinalIgnoreCase) || currentReferralPeriod.Equals("9"))
            {
                return "";// NOT SUPPORT FOR MEDINET.
            }
            else if (currentReferralPeriod.Equals("12 mths", StringComparison.OrdinalIgnoreCase) || currentReferralPeriod.Equals("12 months", StringComparison.OrdinalIgnoreCase) || currentReferralPeriod.Equals("12"))
            {
                return "12";
            }
            else if (currentReferralPeriod.Equals("2 years", StringComparison.OrdinalIgnoreCase)
                     || currentReferralPeriod.Equals("24")
                     || currentReferralPeriod.Equals("24 months")
                     || currentReferralPeriod.Equals("24 mths"))
            {
                return "24";
            }
            else if (currentReferralPeriod.Equals("5 years", StringComparison.OrdinalIgnoreCase))
            {
                return ""; // NOT SUPPORT FOR MEDINET => NULL
            }
            else if (currentReferralPeriod.Equals("Indefinite", StringComparison.OrdinalIgnoreCase)
                || currentReferralPeriod.Equals("I", StringComparison.OrdinalIgnoreCase))
            {
                return "i";
            }
            return "";
        }

        /// <summary>
        /// Runs the named procedure on one database only. When fromPracnet is true it runs on the
        /// Medinet helper, and otherwise on the Pracnet helper. Output parameters in paramObjs,
        /// such as newLinkedObjectGuidOut, carry results back to the caller.
        /// </summary>
        private bool UpdateLinkingRecordDatabase(bool fromPracnet,
                                           string updateStoreName,
                                           DatabaseHelper pracnetDatabaseHelper,
                                           DatabaseHelper medinetDatabaseHelper,
                                           SqlParameter[] paramObjs,
                                           SqlParameter newLinkedObjectGuidOut)
        {
            // Both helpers must be present even though only one is used, so a missing connection
            // on either side stops every update.
            if (pracnetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Pracnet database.");
            }
            if (medinetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Medinet database.");
            }
            // Callers build the array with CreateLinkingParameters, so this check fails only if
            // that builder returns null.
            if (paramObjs == null || paramObjs.Length == 0)
            {
                throw new Exception("Parameters can not be null or empty.");
            }

            if (fromPracnet)
            {
                medinetDatabaseHelper.ExecNonQueryProc(updateStoreName, paramObjs);
            }
            else
            {
                pracnetDatabaseHelper.ExecNonQueryProc(updateStoreName, paramObjs);
            }

            // The method either returns true or throws, and its callers do not read the result.
            return true;
        }
        #endregion

    }
}

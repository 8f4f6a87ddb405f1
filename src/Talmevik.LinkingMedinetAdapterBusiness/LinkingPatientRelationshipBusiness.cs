/*
 * Links a Pracnet family relationship with a Medinet relative record, and pushes relationship
 * changes across. LinkPatientRelationshipInfo loads both rows from the shared contexts and rejects
 * the pair unless the source side's patient and relative are already linked to contacts on the
 * other side. It then copies the relationship type and the translated patient and relative GUIDs,
 * stores each row's GUID on the other, and saves in batches. UpdatePatientRelationshipInfo runs a
 * stored procedure on the opposite database through UpdateLinkingRecordDatabase, writes any
 * returned GUID onto the source row, and unlinks deleted Pracnet records.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterUtils;
using Pracnet = Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Medinet = Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    public class LinkingPatientRelationshipBusiness : ILinkingPatientRelationshipBusiness
    {
        /// <summary>
        /// {0} is the Medinet GUID returned by the procedure, and {1} is the Pracnet relationship
        /// GUID.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = "UPDATE [FamilyRelationships] SET [MedinetPatientRelationshipGuid]='{0}' WHERE GUID='{1}'";
        /// <summary>
        /// Unlinks a Pracnet relationship row, whose GUID is {0}, by nulling its Medinet reference.
        /// </summary>
        private const string RemoveMedinetDeletedLinkedObject = "UPDATE [FamilyRelationships] SET [MedinetPatientRelationshipGuid]=NULL WHERE GUID='{0}'";
        /// <summary>
        /// Medinet counterpart: stores the returned Pracnet GUID ({0}) on the TRelative row whose
        /// GUID is {1}.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = "UPDATE [TRelative] SET [PracnetPatientRelationshipGuid]='{0}' WHERE GUID='{1}'";
        /// <summary>
        /// A static count of link calls since the last save, shared by all instances of this class
        /// and separate from the business linker's count.
        /// </summary>
        public static int nCount = 0;

        /// <summary>
        /// Returns false for null inputs, for GUIDs with no matching row, or when the source side's
        /// patient or relative is unlinked. True means both entities changed in memory only, until
        /// the next batched save.
        /// </summary>
        public bool LinkPatientRelationshipInfo(ILinkingPatientRelationship pracnetObj, ILinkingPatientRelationship medinetObj,
                                                bool replaceByPracnet = true)
        {
            if (pracnetObj == null || medinetObj == null)
                return false;

            try
            {
                Pracnet.FamilyRelationship pracnetRe =
                    DatabaseConnectionManagement.PracnetContext.FamilyRelationships.SingleOrDefault(
                        l => l.GUID == pracnetObj.GUID);
                if (pracnetRe == null)
                    return false;

                Medinet.TRelative medinetRe =
                    DatabaseConnectionManagement.MedinetContext.TRelatives.SingleOrDefault(
                        l => l.GUID == medinetObj.GUID);
                if (medinetRe == null)
                    return false;

                // Copying from Pracnet needs the Pracnet patient and relative to carry Medinet
                // contact GUIDs, and copying from Medinet needs the reverse. Those GUIDs are what
                // gets written onto the other row below.
                if (replaceByPracnet ? !pracnetRe.Patient.MedinetContactGuid.HasValue || !pracnetRe.Relative.MedinetContactGuid.HasValue
                                     : !medinetRe.Patient.PracnetContactGuid.HasValue || !medinetRe.Relative.PracnetContactGuid.HasValue)
                    return false;

                // The mixed text is assigned to both rows so that Relationship and RelativeType
                // match.
                var mixedString = DatabaseConnectionManagement.MixValue(pracnetRe.Relationship, medinetObj.RelativeType, replaceByPracnet);
                pracnetRe.Relationship = mixedString;
                medinetRe.RelativeType = mixedString;

                // Each database has its own contact GUIDs, so references are translated through
                // the winning side's stored links. For example, with replaceByPracnet true, the
                // Medinet PatientGUID becomes the Pracnet patient's MedinetContactGuid.
                if(replaceByPracnet)
                {
                    medinetRe.PatientGUID = pracnetRe.Patient.MedinetContactGuid.Value;
                }
                else
                {
                    pracnetRe.PatientGUID = medinetRe.Patient.PracnetContactGuid.Value;
                }

                if (replaceByPracnet)
                {
                    medinetRe.RelativeGUID = pracnetRe.Relative.MedinetContactGuid.Value;
                }
                else
                {
                    pracnetRe.RelativeGUID = medinetRe.Relative.PracnetContactGuid.Value;
                }
                

                // Each row stores the other's GUID, marking the pair as linked.
                pracnetRe.MedinetPatientRelationshipGuid = medinetRe.GUID;
                medinetRe.PracnetPatientRelationshipGuid = pracnetRe.GUID;

                // Over 101 calls the counter rises from 0 to 101. The next call sees 101 > 100,
                // saves both contexts with every pending change, and resets the count.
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
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns false only for a null input; otherwise it returns true unless an exception is
        /// thrown.
        /// </summary>
        public bool UpdatePatientRelationshipInfo(ILinkingPatientRelationship patientRelationship)
        {
            if (patientRelationship == null)
                return false;

            try
            {
                // The same object sits in the parameter array and is passed separately, so its
                // Value holds the procedure's output after the call.
                SqlParameter newLinkedObjectGUIDOut = new SqlParameter("@NewLinkedObjectGUID",
                                                                       System.Data.SqlDbType.UniqueIdentifier);
                newLinkedObjectGUIDOut.Direction = System.Data.ParameterDirection.Output;

                SqlParameter[] paramObjs = CreateLinkingParameters(patientRelationship, newLinkedObjectGUIDOut);
                if (paramObjs != null && paramObjs.Length > 0)
                {
                    // Working with Pracnet runs the Medinet update procedure; otherwise the
                    // Pracnet one runs.
                    var storeName = "sp_UpdateMedinetPatientRelationship";
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                    {
                        storeName = "sp_UpdatePracnetPatientRelationship";
                    }
                    UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet, storeName,
                                          DatabaseConnectionManagement.PracnetDatabaseHelper,
                                          DatabaseConnectionManagement.MedinetDatabaseHelper, paramObjs, newLinkedObjectGUIDOut);

                    if(newLinkedObjectGUIDOut.Value != null)
                    {
                        Guid retVal = Guid.Empty;

                        // A value that does not parse as a GUID, such as a database null, skips
                        // the write-back and leaves the in-memory link unchanged.
                        if(Guid.TryParse(newLinkedObjectGUIDOut.Value.ToString().Trim(), out retVal) == true)
                        {
                            string query = string.Empty;
                            // The returned GUID names a row in the target database, so it is saved
                            // on the source row.
                            if(DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                query = string.Format(UpdatePracnetExternalIdQuery, retVal, patientRelationship.GUID);
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                            }
                            else
                            {
                                query = string.Format(UpdateMedinetExternalIdQuery, retVal, patientRelationship.GUID);  
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(query);
                            }
                            patientRelationship.LinkedPatientRelationshipGUID = retVal; 
                        }
                    }

                    // This runs after the write-back, so a Pracnet record with a DeletedDate ends
                    // up unlinked in the database and in memory, even when a new GUID came back.
                    // When working with Medinet, nothing is unlinked here.
                    if(DatabaseConnectionManagement.IsWorkingWithPracnet == true)
                    {
                        if(patientRelationship.DeletedDate.HasValue)
                        {
                            string query = "\r\n" + string.Format(RemoveMedinetDeletedLinkedObject, patientRelationship.GUID);
                            DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                            patientRelationship.LinkedPatientRelationshipGUID = null;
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

        private SqlParameter[] CreateLinkingParameters(ILinkingPatientRelationship linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            if (linkingObj == null)
                return null;

            // The output parameter goes last. A null RelativeType is sent as an empty string,
            // while other values are handed to CreateSqlParameter unchanged.
            return new SqlParameter[] {
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedWithObjectGuid", linkingObj.LinkedPatientRelationshipGUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedPatientGUID", linkingObj.LinkedPatientGUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedRelativeGUID", linkingObj.LinkedRelativeGUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@RelativeType", linkingObj.RelativeType ?? string.Empty, 255),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                                    newLinkedObjectGuidOut
                                       };
        }

        /// <summary>
        /// Throws unless both helpers exist and parameters were supplied, even though only one
        /// helper is used. It then runs the named procedure on the database opposite the source:
        /// Medinet when fromPracnet is true, Pracnet otherwise. It returns true whenever it does
        /// not throw.
        /// </summary>
        private bool UpdateLinkingRecordDatabase(bool fromPracnet, string updateStoreName,
                                              Talmevik.LinkingMedinetAdapterCore.DatabaseHelper pracnetDatabaseHelper,
                                              Talmevik.LinkingMedinetAdapterCore.DatabaseHelper medinetDatabaseHelper,
                                              SqlParameter[] paramObjs, SqlParameter newLinkedObjectGuidOut)
        {
            if (pracnetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Pracnet database.");
            }
            if (medinetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Medinet database.");
            }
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

            return true;
        }
    }
}

/*
 * Links a business record in the Pracnet database with its counterpart in the Medinet database,
 * and pushes business changes from one side to the other. LinkBusinessInfo works on the two data
 * contexts held by DatabaseConnectionManagement. It loads both rows, settles each shared field to
 * one value written to both, stores each row's GUID on the other, and saves in batches tracked by
 * a static counter. UpdateBusinessInfo goes through stored procedures instead: it runs the update
 * procedure for the sync direction and writes any GUID the procedure returns back onto the source
 * row.
 */
using System;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterUtils;
using Pracnet = Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Medinet = Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using System.Data;
using System.Data.SqlClient;
using Talmevik.LinkingMedinetAdapterCore;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    public class LinkingBusinessBusiness : ILinkingBusinessBusiness
    {
        /// <summary>
        /// Run on Medinet: {0} receives the Pracnet GUID returned by the procedure, and {1} is the
        /// Medinet BusinessGUID of the row to update.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = "UPDATE TBusinesses SET PracnetBusinessGuid = '{0}' WHERE BusinessGUID='{1}'\r\n";
        /// <summary>
        /// Pracnet counterpart: stores the returned Medinet GUID ({0}) on the dbo.Businesses row
        /// whose GUID is {1}.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = "UPDATE dbo.Businesses SET MedinetBusinessGuid='{0}' WHERE GUID='{1}'\r\n";
        /// <summary>
        /// Counts link calls since the last save. It is static, so every instance of this class
        /// shares one count, separate from the patient relationship class's count.
        /// </summary>
        public static int nCount = 0;

        /// <summary>
        /// Returns false when either input is null or either GUID matches no row. A true result
        /// means both entities were changed in memory, not that they were saved.
        /// </summary>
        public bool LinkBusinessInfo(ILinkingBusiness pracnetObj, ILinkingBusiness medinetObj, bool replaceByPracnet)
        {
            if (pracnetObj == null || medinetObj == null)
                return false;

            try
            {
                // SingleOrDefault yields null when no row matches and throws if several rows share
                // the GUID; that exception reaches the caller through the catch below.
                Pracnet.Business pracnetBiz =
                    DatabaseConnectionManagement.PracnetContext.Businesses.SingleOrDefault(
                        l => l.GUID == pracnetObj.GUID);
                if (pracnetBiz == null)
                    return false;

                Medinet.TBusiness medinetBiz =
                    DatabaseConnectionManagement.MedinetContext.TBusinesses.SingleOrDefault(
                        l => l.BusinessGUID == medinetObj.GUID);
                if (medinetBiz == null)
                    return false;

                // MixValue settles each field once, with replaceByPracnet choosing the direction.
                // The same result goes to both entities so the pair match once saved.
                var mixedBusiness = DatabaseConnectionManagement.MixValue(pracnetBiz.Name, medinetBiz.Name,
                                                                          replaceByPracnet);
                pracnetBiz.Name = mixedBusiness;
                medinetBiz.Name = mixedBusiness;

                var mixedACN = DatabaseConnectionManagement.MixValue(pracnetBiz.ACN, medinetBiz.ACN, replaceByPracnet);
                pracnetBiz.ACN = mixedACN;
                medinetBiz.ACN = mixedACN;


                var mixedABN = DatabaseConnectionManagement.MixValue(pracnetBiz.ABN, medinetBiz.ABN, replaceByPracnet);
                pracnetBiz.ABN = mixedABN;
                medinetBiz.ABN = mixedABN;

                var mixedNote = DatabaseConnectionManagement.MixValue(pracnetBiz.Note, medinetBiz.Note, replaceByPracnet);
                pracnetBiz.Note = mixedNote;
                medinetBiz.Note = mixedNote;


                // Each side stores the other's GUID, which is what marks the pair as linked.
                pracnetBiz.MedinetBusinessGuid = medinetBiz.BusinessGUID;
                medinetBiz.PracnetBusinessGuid = pracnetBiz.GUID;

                // The counter climbs from 0 to 101 over 101 calls, so saving happens on every
                // 102nd call. That call sees 101 > 100, saves both contexts with all changes
                // pending from earlier calls, and resets to 0.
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
        /// Returns true whenever no exception is thrown, including when a null business yields no
        /// parameters and nothing runs.
        /// </summary>
        public bool UpdateBusinessInfo(ILinkingBusiness business)
        {
            try
            {

                // This one object goes into the parameter array and is also passed on its own, so
                // its Value can be read here after the procedure runs.
                SqlParameter newExternalBusinessGuidOut = new SqlParameter("@NewExternalBusinessGUID", System.Data.SqlDbType.UniqueIdentifier);
                newExternalBusinessGuidOut.Direction = System.Data.ParameterDirection.Output;

                SqlParameter[] paramObjs = CreateLinkingParameters(business, newExternalBusinessGuidOut);
                if (paramObjs != null && paramObjs.Length > 0)
                {
                    // Working with Pracnet selects the procedure that updates Medinet; otherwise
                    // the one that updates Pracnet is used.
                    var storeName = "sp_UpdateMedinetBusiness";
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                    {
                        storeName = "sp_UpdatePracnetBusiness";
                    }

                    LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(
                        DatabaseConnectionManagement.IsWorkingWithPracnet,
                        storeName,
                        DatabaseConnectionManagement.PracnetDatabaseHelper,
                        DatabaseConnectionManagement.MedinetDatabaseHelper, paramObjs, newExternalBusinessGuidOut);

                    // A value that does not parse as a GUID, such as a database null, skips the
                    // write-back and leaves business.LinkedBusinessGuid unchanged.
                    if (newExternalBusinessGuidOut.Value != null)
                    {
                        Guid retVal = Guid.Empty;

                        if (Guid.TryParse(newExternalBusinessGuidOut.Value.ToString().Trim(), out retVal) == true)
                        {
                            string query = string.Empty;
                            // The returned GUID names a row in the target database, so it is
                            // stored on the source row: on Pracnet when working with Pracnet, on
                            // Medinet otherwise.
                            if(DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                query = string.Format(UpdatePracnetExternalIdQuery, retVal, business.GUID);
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                            }
                            else
                            {
                                query = string.Format(UpdateMedinetExternalIdQuery, retVal, business.GUID);  
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(query);
                            }
                            business.LinkedBusinessGuid = retVal;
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

        private SqlParameter[] CreateLinkingParameters(ILinkingBusiness linkingObj, SqlParameter newExternalBusinessGuidOut)
        {
            if (linkingObj == null)
                return null;

            // CreateSqlParameter is given a number with each text field: 1 for LinkCode, 255 for
            // Name and Note, 50 for ACN and ABN, and 4 for ClinicCode. The output parameter goes
            // last.
            return new SqlParameter[] {
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedBusinessGuid", linkingObj.LinkedBusinessGuid),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@Name", linkingObj.Name, 255),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@ACN", linkingObj.ACN, 50),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@ABN", linkingObj.ABN, 50),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@Note", linkingObj.Note, 255),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@ClinicCode", linkingObj.ClinicCode, 4),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                                        newExternalBusinessGuidOut
                                };
        }
    }
}

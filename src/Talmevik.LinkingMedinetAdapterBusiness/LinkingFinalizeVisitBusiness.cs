/*
 * Sends a patient's finalized visit to the other database through a stored procedure: the added
 * items, account type, comment and linked-record GUID. It picks the procedure by which side is
 * active and hands the actual write to LinkingBusinessLayerHelper.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterUtils;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    public class LinkingFinalizeVisitBusiness : ILinkingFinalizeVisitBusiness
    {
        public bool UpdateFinalizeVisitInfo(string addedItems, Guid? accountTypeGuid, string comment, Guid medinetPatientGuid, Guid? linkedCreatedGUID)
        {
            try
            {

                // The output parameter is appended to the array so the procedure can return a GUID
                // for the record it links.
                var outputParam = new System.Data.SqlClient.SqlParameter(@"@NewLinkedObjectGUID", SqlDbType.UniqueIdentifier);
                outputParam.Direction = ParameterDirection.Output;

                SqlParameter[] paramObjs = new SqlParameter[]
                {
                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@PatientGuid", medinetPatientGuid),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@AddedItems", addedItems, SqlDbType.VarChar),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@AccountTypeGuid", accountTypeGuid),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@Comment", comment, SqlDbType.VarChar),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkedCreatedGUID),
                    outputParam
                };

                if (paramObjs != null && paramObjs.Length != 0)
                {
                    // The procedure name follows the target. Working with Pracnet runs the Medinet
                    // procedure on the Medinet database; otherwise the Pracnet procedure runs on
                    // the Pracnet database.
                    string spName = @"sp_UpdateMedinetFinalizeVisit";                    
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                    {
                        spName = @"sp_UpdatePracnetFinalizeVisit"; 
                    }
                    
                    LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(
                        DatabaseConnectionManagement.IsWorkingWithPracnet,
                        spName,
                        DatabaseConnectionManagement.PracnetDatabaseHelper,
                        DatabaseConnectionManagement.MedinetDatabaseHelper,
                        paramObjs,
                        outputParam);
                }

                // True is returned whenever the call completes. Any failure, including the
                // helper's null-helper checks, surfaces as an exception rather than as false.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}

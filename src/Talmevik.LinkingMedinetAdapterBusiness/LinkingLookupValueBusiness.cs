/*
 * Writes a lookup value (code, value, provider, description and linked-record GUID) to the
 * database other than the active one. It builds stored-procedure parameters and passes them to
 * LinkingBusinessLayerHelper. On the Medinet side it uses the clinical database helper rather than
 * the general Medinet one.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterUtils;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    public class LinkingLookupValueBusiness : ILinkingLookupValueBusiness
    {
        public bool UpdateLookupValueInfo(ILinkingLookupValue lookupValue)
        {
            try
            {
                var outputParam = new System.Data.SqlClient.SqlParameter(@"@NewLinkedObjectGUID", SqlDbType.UniqueIdentifier);
                outputParam.Direction = ParameterDirection.Output;

                // A null lookupValue yields null parameters, so the write is skipped and the
                // method still returns true.
                SqlParameter[] paramObjs = CreateLinkingParameters(lookupValue);
                if (paramObjs != null && paramObjs.Length != 0)
                {
                    // Working with Pracnet runs the Medinet procedure on the Medinet clinical
                    // database; otherwise the Pracnet procedure runs on the Pracnet database.
                    string spName = @"sp_UpdateMedinetLookupValue";                    
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                    {
                        spName = @"sp_UpdatePracnetLookupValue"; 
                    }
                    
                    LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(
                        DatabaseConnectionManagement.IsWorkingWithPracnet,
                        spName,
                        DatabaseConnectionManagement.PracnetDatabaseHelper,
                        DatabaseConnectionManagement.MedinetClinicalDatabaseHelper,
                        paramObjs,
                        outputParam);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions reach the caller instead of being turned into a false result.
                throw ex;
            }
        }

        /// <summary>
        /// Returns null for a null input, which the caller treats as nothing to write; otherwise it
        /// returns five named parameters in a fixed order.
        /// </summary>
        private SqlParameter[] CreateLinkingParameters(ILinkingLookupValue linkingObj)
        {
            if (linkingObj == null)
            {
                return null;
            }

            return new SqlParameter[] 
            { 
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Code",          linkingObj.Code,                20), 
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Value",         linkingObj.Value,               -1), 
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@ProviderGUID",  linkingObj.ProviderGUID), 
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Description",   linkingObj.Description, SqlDbType.VarChar),
                
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID)
            };
        }
    }
}

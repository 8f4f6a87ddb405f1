/*
 * Links doctor-location records between the Pracnet ProviderBusinessAddresses table and the
 * Medinet TLocations table, and pushes linking data to the other database through stored
 * procedures. LinkDoctorLocationInfo loads one row from each side through the shared contexts in
 * DatabaseConnectionManagement, reconciles their provider number and four reference GUIDs, and
 * cross-stamps each row with the other's GUID. Its changes are saved in batches driven by the
 * static nCount counter, so unsaved edits stay pending in the contexts between calls.
 * UpdateDoctorLocationInfo builds parameters with CreateLinkingParameters, runs the stored
 * procedure, and writes the GUID the procedure returns back into the current side's table.
 */
namespace Talmevik.LinkingMedinetAdapterBusiness
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;

    using Talmevik.Common.Logger;
    using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
    using Talmevik.LinkingMedinetAdapterContracts.Common;
    using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
    using Talmevik.LinkingMedinetAdapterUtils;

    using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
    using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
    using Talmevik.Common.Enums;

    public class LinkingDoctorLocationBusiness : ILinkingDoctorLocationBusiness
    {
        #region Constants and Fields

        /// <summary>
        /// Placeholder {0} takes the GUID returned by the stored procedure and {1} the GUID of the
        /// local row; this one stamps the Pracnet row with its Medinet counterpart.
        /// </summary>
        const string UpdatePracnetExternalIdQuery = "UPDATE [ProviderBusinessAddresses] SET [MedinetDoctorLocationGuid]='{0}' WHERE GUID='{1}'";
        /// <summary>
        /// Medinet counterpart of the query above: it stores the returned Pracnet GUID on the
        /// TLocations row whose LocationGUID matches.
        /// </summary>
        const string UpdateMedinetExternalIdQuery = "UPDATE [TLocations] SET [PracnetDoctorLocationGuid]='{0}' WHERE LocationGUID='{1}'";

        /// <summary>
        /// Static, so one count is shared by every instance; it counts LinkDoctorLocationInfo calls
        /// whose changes have not yet been saved.
        /// </summary>
        public static int nCount = 0;

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false when either argument is null or either row is not found by GUID;
        /// SingleOrDefault throws if a GUID matches more than one row. replaceByPracnet decides
        /// which side wins when both rows hold a value.
        /// </summary>
        public bool LinkDoctorLocationInfo(ILinkingDoctorLocation pracnetObj, ILinkingDoctorLocation medinetObj, bool replaceByPracnet = true)
        {
            if (pracnetObj == null || medinetObj == null)
            {
                return false;
            }

            try
            {
                var pracnetItem = DatabaseConnectionManagement.PracnetContext.ProviderBusinessAddresses.SingleOrDefault(l => l.GUID == pracnetObj.GUID);
                if(pracnetItem==null)
                {
                    return false;
                }

                var medinetItem = DatabaseConnectionManagement.MedinetContext.TLocations.SingleOrDefault(l => l.LocationGUID == medinetObj.GUID);
                if(medinetItem==null)
                {
                    return false;
                }

                // Both rows get the same provider number, so they agree after linking.
                var mixValue = DatabaseConnectionManagement.MixValue(pracnetItem.ProviderNum, medinetItem.ProviderNum, replaceByPracnet);
                pracnetItem.ProviderNum = mixValue;
                medinetItem.ProviderNum = mixValue;

                // Each of the four reference pairs follows the same rule: if only one side is set,
                // the other side receives the matching GUID from the set side's related entity; if
                // both are set, replaceByPracnet picks the direction; if neither is set, nothing
                // changes.
                if (pracnetItem.DefaultLetterHeadGUID.HasValue && !medinetItem.DefaultLetterHeadGUID.HasValue)
                {
                    // The Medinet row receives the Medinet GUID stored on the Pracnet letterhead,
                    // not the Pracnet letterhead GUID itself, because each database keys its own
                    // records.
                    medinetItem.DefaultLetterHeadGUID = pracnetItem.LetterHead.MedinetLetterHeadGuid;
                }
                else if (!pracnetItem.DefaultLetterHeadGUID.HasValue && medinetItem.DefaultLetterHeadGUID.HasValue)
                {
                    pracnetItem.DefaultLetterHeadGUID = medinetItem.TLetterHead.PracnetLetterHeadGuid;
                }
                else if (pracnetItem.DefaultLetterHeadGUID.HasValue && medinetItem.DefaultLetterHeadGUID.HasValue)
                {
                    if (replaceByPracnet)
                    {
                        medinetItem.DefaultLetterHeadGUID = pracnetItem.LetterHead.MedinetLetterHeadGuid;
                    }
                    else
                    {
                        pracnetItem.DefaultLetterHeadGUID = medinetItem.TLetterHead.PracnetLetterHeadGuid;
                    }
                }

                if (pracnetItem.EmployeeGUID.HasValue && !medinetItem.DocStaffGUID.HasValue)
                {
                    medinetItem.DocStaffGUID = pracnetItem.Employee.MedinetContactGuid;
                }
                else if (!pracnetItem.EmployeeGUID.HasValue && medinetItem.DocStaffGUID.HasValue)
                {
                    pracnetItem.EmployeeGUID = medinetItem.TDocStaff.PracnetContactGuid;
                }
                else if (pracnetItem.EmployeeGUID.HasValue && medinetItem.DocStaffGUID.HasValue)
                {
                    if (replaceByPracnet)
                    {
                        medinetItem.DocStaffGUID = pracnetItem.Employee.MedinetContactGuid;
                    }
                    else
                    {
                        pracnetItem.EmployeeGUID = medinetItem.TDocStaff.PracnetContactGuid;
                    }
                }

                if (pracnetItem.BusinessAddressGUID.HasValue && !medinetItem.BusinessAddressGUID.HasValue)
                {
                    medinetItem.BusinessAddressGUID = pracnetItem.BusinessAddress.MedinetBusinessAddressGuid;
                }
                else if (!pracnetItem.BusinessAddressGUID.HasValue && medinetItem.BusinessAddressGUID.HasValue)
                {
                    pracnetItem.BusinessAddressGUID = medinetItem.TBusinessAddress.PracnetBusinessAddressGuid;
                }
                else if (pracnetItem.BusinessAddressGUID.HasValue && medinetItem.BusinessAddressGUID.HasValue)
                {
                    if (replaceByPracnet)
                    {
                        medinetItem.BusinessAddressGUID = pracnetItem.BusinessAddress.MedinetBusinessAddressGuid;
                    }
                    else
                    {
                        pracnetItem.BusinessAddressGUID = medinetItem.TBusinessAddress.PracnetBusinessAddressGuid;
                    }
                }

                // Payee uses a Payee navigation property on both sides, unlike the other pairs,
                // whose Medinet side is named with a T prefix.
                if (pracnetItem.PayeeProviderGUID.HasValue && !medinetItem.PayeeProviderGUID.HasValue)
                {
                    medinetItem.PayeeProviderGUID = pracnetItem.Payee.MedinetContactGuid;
                }
                else if (!pracnetItem.PayeeProviderGUID.HasValue && medinetItem.PayeeProviderGUID.HasValue)
                {
                    pracnetItem.PayeeProviderGUID = medinetItem.Payee.PracnetContactGuid;
                }
                else if (pracnetItem.PayeeProviderGUID.HasValue && medinetItem.PayeeProviderGUID.HasValue)
                {
                    if (replaceByPracnet)
                    {
                        medinetItem.PayeeProviderGUID = pracnetItem.Payee.MedinetContactGuid;
                    }
                    else
                    {
                        pracnetItem.PayeeProviderGUID = medinetItem.Payee.PracnetContactGuid;
                    }
                }
                // Cross-stamping both rows marks them as linked to each other; these are the same
                // columns the update queries in the constants write.
                pracnetItem.MedinetDoctorLocationGuid = medinetItem.LocationGUID;
                medinetItem.PracnetDoctorLocationGuid = pracnetItem.GUID;

                // Trace from a count of zero: calls 1 to 101 only increment, reaching 101; call
                // 102 sees 101 > 100, saves both contexts with every pending change including its
                // own, and resets. Changes from the last partial batch stay unsaved until another
                // call reaches that threshold.
                if (nCount > 100)
                {
                    // Pracnet is saved before Medinet, so if the Medinet save throws, the Pracnet
                    // changes are already saved.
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

        public bool UpdateDoctorLocationInfo(ILinkingDoctorLocation doctorLocation)
        {
            try
            {
                // One output parameter instance is shared with the parameter array and read back
                // after execution, so the caller sees whatever value the procedure assigns.
                var externalDoctorLocationGuidOut = new SqlParameter("@NewExternalDoctorLocationGUID", System.Data.SqlDbType.UniqueIdentifier);
                externalDoctorLocationGuidOut.Direction = System.Data.ParameterDirection.Output;
                var parameters = this.CreateLinkingParameters(doctorLocation, externalDoctorLocationGuidOut);
                // Parameters are null only when doctorLocation is null; the method then skips all
                // database work and still returns true.
                if(parameters!=null && parameters.Length>0)
                {
                    // The procedure is named for the other database: when working with Pracnet,
                    // the Medinet procedure runs, and otherwise the Pracnet one.
                    var spName = "sp_UpdateMedinetDoctorLocation";
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                    {
                        spName = "sp_UpdatePracnetDoctorLocation";
                    }
                    LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(
                        DatabaseConnectionManagement.IsWorkingWithPracnet,
                        spName,
                        DatabaseConnectionManagement.PracnetDatabaseHelper,
                        DatabaseConnectionManagement.MedinetDatabaseHelper,
                        parameters,
                        externalDoctorLocationGuidOut
                        );
                    // ADO.NET reports a SQL NULL output as DBNull.Value rather than null, and its
                    // string form is empty, so TryParse fails and no write-back happens in that
                    // case.
                    if (externalDoctorLocationGuidOut.Value != null)
                    {
                        Guid newGuid = Guid.Empty;
                        if(Guid.TryParse(externalDoctorLocationGuidOut.Value.ToString().Trim(),out newGuid))
                        {
                            // The write-back goes to the current side's table and stores the GUID
                            // the other side produced, so the local row points at its counterpart.
                            var query = string.Empty;
                            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                query = string.Format(UpdatePracnetExternalIdQuery, newGuid, doctorLocation.GUID);
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                            }
                            else
                            {
                                query = string.Format(UpdateMedinetExternalIdQuery, newGuid, doctorLocation.GUID);
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(query);
                            }
                            // The in-memory object is updated only after the database update has
                            // run without throwing.
                            doctorLocation.LinkedDoctorLocationGuid = newGuid;
                        }
                    }
                }
                // This overload only returns true or throws, because the catch block rethrows.
                return true;
            }
            catch (Exception ex)
            {
                // Besides the exception, the provider number and whichever linked employee and
                // payee GUIDs are present are logged to identify the failing record.
                ErrorLogger.WriteLog(ex, ErrorLogLevel.Error);
                ErrorLogger.WriteLog(string.Format("ProviderNum: {0}", doctorLocation.ProviderNum), ErrorLogLevel.Error);
                if (doctorLocation.LinkedEmployeeGUID.HasValue)
                {
                    ErrorLogger.WriteLog(string.Format("LinkedEmployeeGUID: {0}",doctorLocation.LinkedEmployeeGUID.Value), ErrorLogLevel.Error);
                }
                if (doctorLocation.LinkedPayeeProviderGUID.HasValue)
                {
                    ErrorLogger.WriteLog(string.Format("LinkedPayeeProviderGUID: {0}", doctorLocation.LinkedPayeeProviderGUID.Value), ErrorLogLevel.Error);
                }
                throw ex;
            }
        }

        /// <summary>
        /// Returns false for a null or empty list. Otherwise the result turns false if any item's
        /// call returns false; because the single-item overload returns true or throws, an
        /// exception ends the loop and leaves later items unprocessed.
        /// </summary>
        public bool UpdateDoctorLocationInfo(IList<ILinkingDoctorLocation> doctorLocations)
        {
            if (doctorLocations == null || !doctorLocations.Any())
            {
                return false;
            }

            var result=true;
            foreach (var linkingObj in doctorLocations)
            {
                if (!this.UpdateDoctorLocationInfo(linkingObj) && result)
                {
                    result=false;
                }
            }

            return result;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns null for a null object, which the caller reads as "nothing to send". The output
        /// parameter is appended last, so it is the same instance the caller inspects after
        /// execution.
        /// </summary>
        private SqlParameter[] CreateLinkingParameters(ILinkingDoctorLocation linkingObj, SqlParameter externalDoctorLocationGuidOut)
        {
            if (linkingObj == null)
            {
                return null;
            }
            // Parameter names do not always match property names: @SCPId comes from
            // DoctorLocationSCPId and @CreatedDate from RecordCreatedDate. The numeric third
            // argument is passed only for the text fields LinkCode, ProviderNum, LSPNum and SCPId.
            return new[]
                       {
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDoctorLocationGuid", linkingObj.LinkedDoctorLocationGuid),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@ProviderNum", linkingObj.ProviderNum, 8),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedEmployeeGUID", linkingObj.LinkedEmployeeGUID),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LSPNum", linkingObj.LSPNum, 20),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@SCPId", linkingObj.DoctorLocationSCPId, 20),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDefaultLetterHeadGUID", linkingObj.LinkedDefaultLetterHeadGUID),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedBusinessGUID", linkingObj.LinkedBusinessGUID),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedBusinessAddressGUID", linkingObj.LinkedBusinessAddressGUID),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedPayeeProviderGUID", linkingObj.LinkedPayeeProviderGUID),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedBankAccountGUID", linkingObj.LinkedBankAccountGUID),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                           SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                           externalDoctorLocationGuidOut
                       };
        }

        #endregion
    }
}

/*
 * Keeps a business address stored in both Pracnet and MediNet in step. LinkBusinessAddressInfo
 * loads the matching entity from each database context and passes each field pair, with the
 * replaceByPracnet flag, to DatabaseConnectionManagement.MixValue. It writes that one result to
 * both entities and stores each record's GUID on the other, saving both contexts only once every
 * so many calls. UpdateBusinessAddressInfo instead sends one record to a stored procedure chosen
 * by DatabaseConnectionManagement.IsWorkingWithPracnet, then writes the GUID returned in an output
 * parameter back onto the local row and onto the passed object. The list overload runs the
 * single-record update for each item.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterUtils;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// Description:    This business class provides users with the function to link/unlink a BusinessAddress record in MediNet program with 
    ///                 the BusinessAddress record in Pracnet program.
    /// Notes:          none
    /// </summary>
    public class LinkingBusinessAddressBusiness : ILinkingBusinessAddressBusiness
    {
        /// <summary>
        /// Counts LinkBusinessAddressInfo calls since both contexts were last saved. It is static,
        /// so every instance of this class shares one counter, separate from the one in the letter
        /// head class. Starting from 0, calls 1 to 101 raise it to 101 without saving. Call 102
        /// sees 101 &gt; 100, saves both contexts and resets it to 0, so a save happens once every
        /// 102 calls.
        /// </summary>
        public static int nCount;
        /// <summary>
        /// This function goal is to allow user to link an BusinessAddress record in MediNet with an BusinessAddress record in Pracnet.
        /// </summary>
        /// <param name="pracnetObj">BusinessAddress in Pracnet</param>
        /// <param name="medinetObj">BusinessAddress in MediNet</param>
        /// <param name="replaceByPracnet">Replace MediNet info By Pracnet ?</param>
        /// <returns>True if the link is created.</returns>
        public bool LinkBusinessAddressInfo(ILinkingBusinessAddress pracnetObj, ILinkingBusinessAddress medinetObj, bool replaceByPracnet)
        {
            // A null object on either side ends with false before any database access.
            if ((pracnetObj == null) || (medinetObj == null))
            {
                return false;
            }

            try
            {
                // SingleOrDefault gives null when no Pracnet row has this GUID, which ends with
                // false, and throws when more than one does; that exception reaches the caller
                // through the catch below.
                var pracnetCore = DatabaseConnectionManagement.PracnetContext.BusinessAddresses.SingleOrDefault(l => l.GUID == pracnetObj.GUID);
                if (pracnetCore == null)
                {
                    return false;
                }

                // The MediNet row is matched on its own GUID column against the MediNet object's
                // GUID.
                var medinetCore = DatabaseConnectionManagement.MedinetContext.TBusinessAddresses.SingleOrDefault(l => l.GUID == medinetObj.GUID);
                if (medinetCore == null)
                {
                    return false;
                }

                // The owning business follows the flag. With replaceByPracnet, the MediNet row is
                // pointed at the MediNet business that the Pracnet business records as its
                // partner; otherwise the Pracnet row takes the Pracnet GUID recorded on the
                // MediNet business. A row is left unchanged when the navigation property is null.
                if (replaceByPracnet)
                {
                    if (pracnetCore.Business!=null)
                    {
                    medinetCore.BusinessGUID = pracnetCore.Business.MedinetBusinessGuid;}
                }
                else
                {
                    if (medinetCore.TBusiness != null)
                    {
                        // The nullable GUID is checked first because casting a null Guid? to Guid
                        // throws.
                        if (medinetCore.TBusiness.PracnetBusinessGuid != null) pracnetCore.BusinessGUID = (Guid) medinetCore.TBusiness.PracnetBusinessGuid;
                    }
                }

                // Each field follows one pattern: MixValue receives the Pracnet value, the MediNet
                // value and the flag, and its single result is written to both entities so the
                // rows agree on that field. Column names differ between the schemas, such as
                // BranchName against Branch and Fax against FAX.
                string branchName = DatabaseConnectionManagement.MixValue(pracnetCore.BranchName, medinetCore.Branch, replaceByPracnet);
                pracnetCore.BranchName = branchName;medinetCore.Branch = branchName;

                string streetAddress = DatabaseConnectionManagement.MixValue(pracnetCore.StreetAddress, medinetCore.StreetAddress, replaceByPracnet);
                pracnetCore.StreetAddress = streetAddress;medinetCore.StreetAddress = streetAddress;

                string postCode = DatabaseConnectionManagement.MixValue(pracnetCore.Postcode, medinetCore.Postcode, replaceByPracnet);
                pracnetCore.Postcode = postCode;medinetCore.Postcode = postCode;

                string suburb = DatabaseConnectionManagement.MixValue(pracnetCore.Suburb, medinetCore.Suburb, replaceByPracnet);
                pracnetCore.Suburb = suburb;medinetCore.Suburb = suburb;

                string state = DatabaseConnectionManagement.MixValue(pracnetCore.State, medinetCore.State, replaceByPracnet);
                pracnetCore.State = state;medinetCore.State = state;

                string workPhone = DatabaseConnectionManagement.MixValue(pracnetCore.WorkPhone, medinetCore.WorkPhone, replaceByPracnet);
                pracnetCore.WorkPhone = workPhone;medinetCore.WorkPhone = workPhone;

                string emailAddress = DatabaseConnectionManagement.MixValue(pracnetCore.Email, medinetCore.Email, replaceByPracnet);
                pracnetCore.Email = emailAddress;medinetCore.Email = emailAddress;

                string fax = DatabaseConnectionManagement.MixValue(pracnetCore.Fax, medinetCore.FAX, replaceByPracnet);
                pracnetCore.Fax = fax;medinetCore.FAX = fax;

                string memo = DatabaseConnectionManagement.MixValue(pracnetCore.Note, medinetCore.Note, replaceByPracnet);
                pracnetCore.Note = memo;medinetCore.Note = memo;

                // The colour and default flag go through MixValue like the text fields, but their
                // results are cast to int? and bool before being written to both sides; the bool
                // cast needs a non-null result.
                int? apptBookColor = (int?)DatabaseConnectionManagement.MixValue(pracnetCore.ApptBookColor, medinetCore.ApptBookColor, replaceByPracnet);
                pracnetCore.ApptBookColor = apptBookColor;medinetCore.ApptBookColor = apptBookColor;   

                bool isDefault = (bool)DatabaseConnectionManagement.MixValue(pracnetCore.IsDefault, medinetCore.DefaultUse, replaceByPracnet);
                pracnetCore.IsDefault = isDefault;medinetCore.DefaultUse = isDefault;   

                // Each row records the other's GUID, which is what links the pair, whatever the
                // flag.
                pracnetCore.MedinetBusinessAddressGuid = medinetCore.GUID;
                medinetCore.PracnetBusinessAddressGuid = pracnetCore.GUID;

                // Changes stay tracked in both contexts and are written only when the shared
                // counter is above 100, Pracnet before MediNet. The reset comes after both saves,
                // so if a save throws the counter stays above 100 and the next call tries again.
                if (nCount > 100)
                {
                    DatabaseConnectionManagement.PracnetContext.SaveChanges();
                    DatabaseConnectionManagement.MedinetContext.SaveChanges();
                    nCount = 0;
                }
                else
                {
                    nCount = nCount + 1;
                }
                

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// MediNet write-back statement: string.Format puts the GUID returned by the procedure in
        /// {0} and the local record's GUID in {1}.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = @"UPDATE TBusinessAddress SET PracnetBusinessAddressGuid = '{0}' WHERE GUID='{1}'
";
        /// <summary>
        /// Pracnet counterpart of the statement above, with the same placeholder order.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = @"UPDATE dbo.BusinessAddresses SET MedinetBusinessAddressGuid='{0}' WHERE GUID='{1}'
";
        /// <summary>
        /// This function goal is to update BusinessAddress info in Pracnet program to MediNet.
        /// </summary>
        /// <param name="businessAddress">The BusinessAddress info in Pracnet</param>
        /// <returns>True if the BusinessAddress is saved in MediNet.</returns>
        public bool UpdateBusinessAddressInfo(ILinkingBusinessAddress businessAddress)
        {
            try
            {
                // Output parameter through which the procedure returns the GUID of the record on
                // the other side; it goes last in the parameter array and is read after the call.
                SqlParameter newExternalBusinessAddressGuidOut = new SqlParameter("@NewExternalBusinessAddressGUID", System.Data.SqlDbType.UniqueIdentifier) { Direction = System.Data.ParameterDirection.Output };

                SqlParameter[] parameters = CreateLinkingParameters(businessAddress, newExternalBusinessAddressGuidOut);
                // CreateLinkingParameters returns null only for a null record, so a null input
                // counts as success with nothing sent.
                if (parameters == null || parameters.Length <= 0)
                {
                    return true;
                }

                // Working with Pracnet sends the record to the MediNet procedure; otherwise it
                // goes to the Pracnet one.
                string storeProcedureName = "sp_UpdateMedinetBusinessAddress";
                if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    storeProcedureName = "sp_UpdatePracnetBusinessAddress";
                }

                // The chosen procedure, both database helpers and the flag are passed together;
                // the output parameter is read only after this returns.
                LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet, storeProcedureName, DatabaseConnectionManagement.PracnetDatabaseHelper, DatabaseConnectionManagement.MedinetDatabaseHelper, parameters, newExternalBusinessAddressGuidOut);

                if (newExternalBusinessAddressGuidOut.Value != null)
                {
                    Guid outGuid;
                    // The value is turned to a string, trimmed and parsed, so only a value that
                    // reads as a GUID leads to the write-back; a DBNull value does not parse and
                    // skips it.
                    if (Guid.TryParse(newExternalBusinessAddressGuidOut.Value.ToString().Trim(), out outGuid))
                    {
                        var updateQuery = string.Empty;
                        // The returned GUID is stored locally: in the Pracnet row's MediNet link
                        // column when working with Pracnet, otherwise in the MediNet row's Pracnet
                        // link column, both found by businessAddress.GUID.
                        if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                        {
                            updateQuery = string.Format(UpdatePracnetExternalIdQuery, outGuid, businessAddress.GUID);
                            DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(updateQuery);
                        }
                        else
                        {
                            updateQuery = string.Format(UpdateMedinetExternalIdQuery, outGuid, businessAddress.GUID);
                            DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(updateQuery);
                        }

                        // The caller's object also gets the new link, with no reload needed.
                        businessAddress.LinkedBusinessAddressGuid = outGuid;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Create sql parameters for insert/update business address info.
        /// </summary>
        /// <param name="linkingObj"></param>
        /// <param name="newExternalBusinessAddressGuidOut">The output guid parameter.</param>
        /// <returns></returns>
        private SqlParameter[] CreateLinkingParameters(ILinkingBusinessAddress linkingObj, SqlParameter newExternalBusinessAddressGuidOut)
        {
            // A null record yields null rather than an empty array, which the caller treats as
            // nothing to send.
            if (linkingObj == null)
            {
                return null;
            }

            // Names must match the stored procedure's parameters, since SQL Server binds procedure
            // parameters by name; some properties feed differently named ones, such as FaxNumber
            // for @Fax and RecordCreatedDate for @CreatedDate. The caller's output parameter goes
            // last so that same object can be read after execution.
            return new[]
            {
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedBusinessAddressGuid", linkingObj.LinkedBusinessAddressGuid),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedBusinessGUID", linkingObj.LinkedBusinessGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@BranchName", linkingObj.BranchName, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@StreetAddress", linkingObj.StreetAddress, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Postcode", linkingObj.Postcode, 6),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Suburb", linkingObj.Suburb, 50),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@State", linkingObj.State, 3),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@WorkPhone", linkingObj.WorkPhone, 50),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Email", linkingObj.Email, 50),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Fax", linkingObj.FaxNumber, 50),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Note", linkingObj.Note, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@ApptBookColor", linkingObj.ApptBookColor),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsDefault", linkingObj.IsDefault),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                newExternalBusinessAddressGuidOut
            };
        }

        /// <summary>
        /// This function goal is to update BusinessAddress info in Pracnet program to MediNet.
        /// </summary>
        /// <param name="businessAddresses">The list of BusinessAddress info in Pracnet</param>
        /// <returns>True if all BusinessAddress are saved in MediNet.</returns>
        public bool UpdateBusinessAddressInfo(IList<ILinkingBusinessAddress> businessAddresses)
        {
            // A null or empty list returns false, unlike the single overload, which treats a null
            // record as success.
            if (businessAddresses == null || !businessAddresses.Any())
            {
                return false;
            }

            // Every item is visited even after a failure, and the flag only moves from true to
            // false. The single overload returns true on every path that does not throw, so an
            // exception from any item is what ends the loop and reaches the caller.
            bool result = true;
            foreach (var businessAddress in businessAddresses)
            {
                if (!UpdateBusinessAddressInfo(businessAddress) && result)
                {
                    result = false;
                }
            }

            return result;
        }            
    }   
}

/*
 * Keeps a bank account in the Pracnet database and its counterpart in the Medinet database linked
 * to each other. LinkBankAccountInfo works through the two data contexts held by
 * DatabaseConnectionManagement. It loads both rows by GUID, gives them a shared BSB value and
 * writes each row's key into the other, saving in batches counted by a static field.
 * UpdateBankAccountInfo goes through a stored procedure, chosen by which system is current, with
 * parameters built by CreateLinkingParameters. When that procedure returns a new linked GUID, the
 * method writes it back with plain SQL to the current system's row and to the passed object.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Talmevik.Common.Utils;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterUtils;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// The bank account linking business.
    /// </summary>
    public class LinkingBankAccountBusiness : ILinkingBankAccountBusiness
    {
        /// <summary>
        /// The update medinet external query id
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = "UPDATE TBankAccounts SET PracnetBankAccountGuid = '{0}' " +
                                                            "WHERE BankAccountGUID='{1}'\r\n";

        /// <summary>
        /// The update practcet external query id
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = "UPDATE dbo.BankAccounts SET MedinetBankAccountGuid='{0}'" +
                                                            " WHERE GUID='{1}'\r\n";

        /// <summary>
        /// Counts LinkBankAccountInfo calls since the last save; being static, the count is shared
        /// by every instance of this class.
        /// </summary>
        public static int nCount = 0;

        #region ILinkingBankAccountBusiness Members

        /// <summary>
        /// Updates the bank account information.
        /// </summary>
        /// <param name="pracnetObj">The pracnet object.</param>
        /// <param name="medinetObj">The medinet object.</param>
        /// <param name="replaceByPracnet">if set to <c>true</c> [replace by pracnet].</param>
        /// <returns></returns>
        public bool LinkBankAccountInfo(ILinkingBankAccount pracnetObj, ILinkingBankAccount medinetObj,
                                        bool replaceByPracnet)
        {
            // Either object missing means there is nothing to link, so false is returned before
            // any database lookup.
            if (pracnetObj == null || medinetObj == null)
                return false;

            try
            {
                //Get bank accounts object
                var pracnetBankAccount =
                    DatabaseConnectionManagement.PracnetContext.BankAccounts.SingleOrDefault(
                        l => l.GUID == pracnetObj.GUID);

                // SingleOrDefault gives null when no Pracnet row has this GUID, which ends the
                // call with false; more than one match makes it throw, and the catch below
                // rethrows that.
                if (pracnetBankAccount == null)
                    return false;

                var medinetBankAccount =
                    DatabaseConnectionManagement.MedinetContext.TBankAccounts.SingleOrDefault(
                        l => l.BankAccountGUID == medinetObj.GUID);

                // The Medinet row is looked up by BankAccountGUID, its own key column, and a miss
                // likewise returns false before either row has been modified.
                if (medinetBankAccount == null)
                    return false;

                //merge BSB.
                var mixedFieldValue = DatabaseConnectionManagement.MixValue(pracnetBankAccount.BSB, medinetBankAccount.BSB, replaceByPracnet);
                // MixValue is given both BSB values and the replaceByPracnet flag, and whatever it
                // returns is written to both rows so the two systems end up holding the same BSB.
                pracnetBankAccount.BSB = mixedFieldValue;
                medinetBankAccount.BSB = mixedFieldValue;

                // set links
                pracnetBankAccount.MedinetBankAccountGuid = medinetBankAccount.BankAccountGUID;
                // Each row stores the other's key: the Pracnet row gets the Medinet
                // BankAccountGUID and the Medinet row gets the Pracnet GUID.
                medinetBankAccount.PracnetBankAccountGuid = pracnetBankAccount.GUID;

                // save changes
                if (nCount>100 ){
                // Both contexts are saved only when nCount is above 100. Starting from 0, calls 1
                // to 101 just increment it, and call 102 saves and resets it, so edits from
                // earlier calls stay pending in the contexts until such a save.
                DatabaseConnectionManagement.PracnetContext.SaveChanges();
                DatabaseConnectionManagement.MedinetContext.SaveChanges();
                    // Resetting after both saves starts the next batch; if either SaveChanges
                    // throws, the count stays above 100 and the next call tries to save again.
                    nCount = 0;
                }
                else
                {
                    nCount++;
                }
                

                // True means the two rows were linked in the contexts, whether or not this
                // particular call saved them.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates the bank account information.
        /// </summary>
        /// <param name="bankAccount">The bank account.</param>
        /// <returns></returns>
        public bool UpdateBankAccountInfo(ILinkingBankAccount bankAccount)
        {
            try
            {
                // Create output parameter
                var newLinkedObjectGuidOut = new SqlParameter("@NewLinkedObjectGUID", System.Data.SqlDbType.UniqueIdentifier)
                                                      {
                                                          Direction = System.Data.ParameterDirection.Output
                                                      };
                // A null bankAccount yields a null array, which skips the whole procedure block
                // and still returns true.
                SqlParameter[] linkingParameters = CreateLinkingParameters(bankAccount, newLinkedObjectGuidOut);
                if (linkingParameters != null && linkingParameters.Length > 0)
                {
                    // The procedure is named for the system being updated, the opposite of the one
                    // currently worked with: Pracnet mode calls the Medinet procedure, and Medinet
                    // mode calls the Pracnet one.
                    string storeProcedureName = "sp_UpdateMedinetBankAccount";
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                        storeProcedureName = "sp_UpdatePracnetBankAccount";
                    // Run sp to update linking table and update the rest of the records in the other system
                    LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet
                                                                           , storeProcedureName, DatabaseConnectionManagement.PracnetDatabaseHelper
                                                                           , DatabaseConnectionManagement.MedinetDatabaseHelper,
                                                                           linkingParameters
                                                                           , newLinkedObjectGuidOut);
                    // Check if a new linking record guid was returned and update the external system with the linked object's guid
                    if (newLinkedObjectGuidOut.Value != null)
                    {
                        Guid result = Guid.Empty;
                        // The output is read only after UpdateLinkingRecordDatabase has run; an
                        // output left as SQL NULL, or any value that is not a GUID, fails TryParse
                        // and skips the write-back.
                        if (Guid.TryParse(newLinkedObjectGuidOut.Value.ToString().Trim(), out result))
                        {
                            string query = string.Empty;
                            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                // In Pracnet mode the returned GUID goes into
                                // MedinetBankAccountGuid of the Pracnet row whose GUID is this
                                // account's, so the current system stores its partner's key.
                                query = string.Format(UpdatePracnetExternalIdQuery, result, bankAccount.GUID);
                                // use pracnet database helper to update the record
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                            }
                            else
                            {
                                // In Medinet mode the same write-back targets TBankAccounts,
                                // matching on BankAccountGUID and setting PracnetBankAccountGuid.
                                query = string.Format(UpdateMedinetExternalIdQuery, result, bankAccount.GUID);
                                // use medinet database helper to update the record
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(query);
                            }
                            // Update entity model
                            bankAccount.LinkedBankAccountGuid = result;
                        }
                    }
                }
                // True is returned whether or not a new GUID came back; failures reach the caller
                // only as exceptions.
                return true;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Creates the string paramters.
        /// </summary>
        /// <param name="linkingObj">The linking obj.</param>
        /// <param name="newLinkedObjectGuidOut">The new linked object GUID out.</param>
        /// <returns></returns>
        private SqlParameter[] CreateLinkingParameters(ILinkingBankAccount linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            // Null input returns null rather than an empty array; the caller's check handles both
            // the same way.
            if (linkingObj == null)
                return null;
            // The numeric third arguments are handed to CreateSqlParameter as sizes for the text
            // fields. The output parameter goes last, so the instance created by the caller is the
            // one whose Value is read after the procedure runs.
            return new[]{
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedWithObjectGuid", linkingObj.LinkedBankAccountGuid),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@BSB", linkingObj.BSB, 30),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@AccountNum", linkingObj.AccountNum, 30),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@AccountName", linkingObj.AccountName, 30),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@MerchantID", linkingObj.MerchantID, 20),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                                newLinkedObjectGuidOut
                            };
        }
        #endregion
    }
}

/*
 * Keeps a letter head stored in both Pracnet and MediNet in step. LinkLetterHeadInfo finds the
 * entity on each side and passes the name, the note and each text line with its style through
 * DatabaseConnectionManagement.MixValue under the replaceByPracnet flag. It writes each result to
 * both entities and cross-stores their GUIDs, saving both contexts only after enough calls.
 * UpdateLetterHeadInfo sends one letter head to the stored procedure chosen by
 * DatabaseConnectionManagement.IsWorkingWithPracnet, then writes the returned GUID back to the
 * local row and to the passed object.
 */
using System;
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
    /// Description:    This business class provides users with the function to link/unlink a MediNet letter head with
    ///                 the letter head in Pracnet.
    /// Notes:          none
    /// </summary>
    public class LinkingLetterHeadBusiness : ILinkingLetterHeadBusiness
    {
        /// <summary>
        /// Static counter of link calls since the last save, shared by every instance of this class
        /// and separate from the business address counter. The call that finds it above 100 saves
        /// both contexts and resets it, so from 0 a save comes once every 102 calls.
        /// </summary>
        public static int nCount;
        /// <summary>
        /// This function goal is to allow user to link an MediNet letter head with a letter head in Pracnet.
        /// </summary>
        /// <param name="pracnetObj">Letter Head in Pracnet</param>
        /// <param name="medinetObj">Letter Head in MediNet</param>
        /// <param name="replaceByPracnet">Replace MediNet letter head info By Pracnet ?</param>
        /// <returns>True if the link is created.</returns>
        public bool LinkLetterHeadInfo(ILinkingLetterHead pracnetObj, ILinkingLetterHead medinetObj, bool replaceByPracnet)
        {
            // A null object on either side ends with false before any lookup.
            if ((pracnetObj == null) || (medinetObj == null))
            {
                return false;
            }

            try
            {
                // FirstOrDefault takes the first match when several rows share the GUID, so a
                // duplicate does not throw here; no match ends with false.
                var pracnetCore = DatabaseConnectionManagement.PracnetContext.LetterHeads.FirstOrDefault(l => l.GUID == pracnetObj.GUID);
                if (pracnetCore == null)
                {
                    return false;
                }

                // MediNet letter heads are keyed by LetterHeadGUID, which is compared with the
                // MediNet object's GUID.
                var medinetCore = DatabaseConnectionManagement.MedinetContext.TLetterHeads.FirstOrDefault(l => l.LetterHeadGUID == medinetObj.GUID);
                if (medinetCore == null)
                {
                    return false;
                }

                // One string variable is reused for every text field: MixValue picks between the
                // Pracnet and MediNet values under the flag, and the result goes to both entities.
                string values = DatabaseConnectionManagement.MixValue(pracnetCore.Name, medinetCore.Name, replaceByPracnet);
                pracnetCore.Name = values; medinetCore.Name = values;

                values = DatabaseConnectionManagement.MixValue(pracnetCore.Left1, medinetCore.Left1, replaceByPracnet);
                pracnetCore.Left1 = values; medinetCore.Left1 = values;

                // Styles are byte arrays; the result is converted with as byte[], so a result that
                // is not a byte array becomes null on both sides.
                var valuesObj = DatabaseConnectionManagement.MixValue(pracnetCore.Left1Style, medinetCore.Left1Style, replaceByPracnet);
                pracnetCore.Left1Style = valuesObj as byte[]; medinetCore.Left1Style = valuesObj as byte[];

                // Each left line is reconciled as text first, then its style, in the same pattern
                // as line one.
                values = DatabaseConnectionManagement.MixValue(pracnetCore.Left2, medinetCore.Left2, replaceByPracnet);
                pracnetCore.Left2 = values; medinetCore.Left2 = values;

                valuesObj = DatabaseConnectionManagement.MixValue(pracnetCore.Left2Style, medinetCore.Left2Style, replaceByPracnet);
                pracnetCore.Left2Style = valuesObj as byte[]; medinetCore.Left2Style = valuesObj as byte[];


                values = DatabaseConnectionManagement.MixValue(pracnetCore.Left3, medinetCore.Left3, replaceByPracnet);
                pracnetCore.Left3 = values; medinetCore.Left3 = values;

                valuesObj = DatabaseConnectionManagement.MixValue(pracnetCore.Left3Style, medinetCore.Left3Style, replaceByPracnet);
                pracnetCore.Left3Style = valuesObj as byte[]; medinetCore.Left3Style = valuesObj as byte[];

                // The right-hand column has four lines, each handled with its style in the same
                // text-then-style order as the left lines.
                values = DatabaseConnectionManagement.MixValue(pracnetCore.Right1, medinetCore.Right1, replaceByPracnet);
                pracnetCore.Right1 = values; medinetCore.Right1 = values;

                valuesObj = DatabaseConnectionManagement.MixValue(pracnetCore.Right1Style, medinetCore.Right1Style, replaceByPracnet);
                pracnetCore.Right1Style = valuesObj as byte[]; medinetCore.Right1Style = valuesObj as byte[];


                values = DatabaseConnectionManagement.MixValue(pracnetCore.Right2, medinetCore.Right2, replaceByPracnet);
                pracnetCore.Right2 = values; medinetCore.Right2 = values;

                valuesObj = DatabaseConnectionManagement.MixValue(pracnetCore.Right2Style, medinetCore.Right2Style, replaceByPracnet);
                pracnetCore.Right2Style = valuesObj as byte[]; medinetCore.Right2Style = valuesObj as byte[];


                values = DatabaseConnectionManagement.MixValue(pracnetCore.Right3, medinetCore.Right3, replaceByPracnet);
                pracnetCore.Right3 = values; medinetCore.Right3 = values;

                valuesObj = DatabaseConnectionManagement.MixValue(pracnetCore.Right3Style, medinetCore.Right3Style, replaceByPracnet);
                pracnetCore.Right3Style = valuesObj as byte[]; medinetCore.Right3Style = valuesObj as byte[];


                values = DatabaseConnectionManagement.MixValue(pracnetCore.Right4, medinetCore.Right4, replaceByPracnet);
                pracnetCore.Right4 = values; medinetCore.Right4 = values;

                valuesObj = DatabaseConnectionManagement.MixValue(pracnetCore.Right4Style, medinetCore.Right4Style, replaceByPracnet);
                pracnetCore.Right4Style = valuesObj as byte[]; medinetCore.Right4Style = valuesObj as byte[];

                // The note is reconciled last, like the other text fields.
                values = DatabaseConnectionManagement.MixValue(pracnetCore.Note, medinetCore.Note, replaceByPracnet);
                pracnetCore.Note = values; medinetCore.Note = values;

                // Each entity records the other's key; on the MediNet side that key is
                // LetterHeadGUID rather than a GUID column.
                pracnetCore.MedinetLetterHeadGuid = medinetCore.LetterHeadGUID;
                medinetCore.PracnetLetterHeadGuid = pracnetCore.GUID;

                // Tracked changes are saved only when the counter is above 100, Pracnet first. The
                // reset follows both saves, so if either throws, the next call tries the save
                // again.
                if (nCount > 100)
                {
                    DatabaseConnectionManagement.PracnetContext.SaveChanges();
                    DatabaseConnectionManagement.MedinetContext.SaveChanges();
                    nCount = 0;
                }
                else
                { nCount=nCount+1; }
                

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// MediNet write-back: sets the Pracnet link column on the row whose LetterHeadGUID matches
        /// {1}, with {0} being the GUID returned by the procedure.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = @"UPDATE TLetterHeads SET PracnetLetterHeadGuid = '{0}' WHERE LetterHeadGUID='{1}'
";
        /// <summary>
        /// Pracnet write-back, matched on the plain GUID column, with the same placeholder order.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = @"UPDATE dbo.LetterHeads SET MedinetLetterHeadGuid='{0}' WHERE GUID='{1}'
";
        /// <summary>
        /// This function goal is to update letter head info in Pracnet program to MediNet.
        /// </summary>
        /// <param name="letterHead">The letter head info in Pracnet</param>
        /// <returns>True if the letter head is saved in MediNet.</returns>
        public bool UpdateLetterHeadInfo(ILinkingLetterHead letterHead)
        {
            try
            {
                // Output parameter, named @NewLinkedObjectGUID for these procedures, through which
                // the GUID of the record on the other side comes back.
                SqlParameter newLinkedObjectGuidOut = new SqlParameter("@NewLinkedObjectGUID", System.Data.SqlDbType.UniqueIdentifier) { Direction = System.Data.ParameterDirection.Output };

                SqlParameter[] parameters = CreateLinkingParameters(letterHead, newLinkedObjectGuidOut);

                // Parameters are null only for a null letter head, which is reported as success
                // with nothing sent.
                if (parameters == null || parameters.Length <= 0)
                {
                    return true;
                }

                // Working with Pracnet sends the record to the MediNet procedure; otherwise it
                // goes to the Pracnet one.
                string storeProcedureName = "sp_UpdateMedinetLetterHead";
                if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    storeProcedureName = "sp_UpdatePracnetLetterHead";
                }

                // The output parameter's value is read only after this call returns.
                LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet, storeProcedureName, DatabaseConnectionManagement.PracnetDatabaseHelper, DatabaseConnectionManagement.MedinetDatabaseHelper, parameters, newLinkedObjectGuidOut);

                if (newLinkedObjectGuidOut.Value != null)
                {
                    Guid outGuid;
                    // Only a value that parses as a GUID after trimming triggers the write-back;
                    // DBNull does not parse.
                    if (Guid.TryParse(newLinkedObjectGuidOut.Value.ToString().Trim(), out outGuid))
                    {
                        var updateQuery = string.Empty;
                        // The returned GUID is stored in the local database, Pracnet when working
                        // with Pracnet and MediNet otherwise, on the row found by letterHead.GUID.
                        if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                        {
                            updateQuery = string.Format(UpdatePracnetExternalIdQuery, outGuid, letterHead.GUID);
                            DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(updateQuery);
                        }
                        else
                        {
                            updateQuery = string.Format(UpdateMedinetExternalIdQuery, outGuid, letterHead.GUID);
                            DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(updateQuery);
                        }
                        
                        // The passed object also gets the new link GUID.
                        letterHead.LinkedLetterHeadGuid = outGuid;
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
        /// Create sql parameters for insert/update Letter Head info.
        /// </summary>
        /// <param name="linkingObj"></param>
        /// <param name="newLinkedObjectGuidOut">The output guid parameter.</param>
        /// <returns></returns>
        private SqlParameter[] CreateLinkingParameters(ILinkingLetterHead linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            // A null letter head gives null, which the caller checks for.
            if (linkingObj == null)
            {
                return null;
            }

            // Names must match the stored procedure's parameters, and the current link is sent as
            // @LinkedWithObjectGuid. Each style is passed with SqlDbType.VarBinary and 500. Left4
            // and Left4Style are sent here, though the link step does not reconcile them. The
            // caller's output parameter goes last.
            return new[]
            {
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedWithObjectGuid", linkingObj.LinkedLetterHeadGuid),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Name", linkingObj.Name, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Left1", linkingObj.Left1, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Left1Style", linkingObj.Left1Style, System.Data.SqlDbType.VarBinary, 500),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Left2", linkingObj.Left2, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Left2Style", linkingObj.Left2Style, System.Data.SqlDbType.VarBinary, 500),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Left3", linkingObj.Left3, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Left3Style", linkingObj.Left3Style, System.Data.SqlDbType.VarBinary, 500),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Right1", linkingObj.Right1, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Right1Style", linkingObj.Right1Style, System.Data.SqlDbType.VarBinary, 500),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Right2", linkingObj.Right2, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Right2Style", linkingObj.Right2Style, System.Data.SqlDbType.VarBinary, 500),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Right3", linkingObj.Right3, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Right3Style", linkingObj.Right3Style, System.Data.SqlDbType.VarBinary, 500),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Right4", linkingObj.Right4, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Right4Style", linkingObj.Right4Style, System.Data.SqlDbType.VarBinary, 500),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Note", linkingObj.Note, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Left4", linkingObj.Left4, 255),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Left4Style", linkingObj.Left4Style, System.Data.SqlDbType.VarBinary, 500),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                newLinkedObjectGuidOut
            };
        }
    }
}

/*
 * Links an email/SMS template row in the Pracnet MessageTemplates table with one in the Medinet
 * SMSTemplates table. One path loads both rows through the two data contexts and merges each field
 * with MixValue under the replaceByPracnet choice. It then stamps each row with the other's GUID
 * and saves the contexts in batches, counted by a static field. The other path sends the
 * template's fields to a stored procedure, reads the linked record's GUID from an output parameter
 * and writes it into the local row with a plain UPDATE.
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
    public class LinkingEmailSmsTemplateBusiness : ILinkingEmailSmsTemplateBusiness
    {
        #region Private Const Variable

        /// <summary>
        /// {0} is the Pracnet GUID to store and {1} the GUID of the Medinet row; both are Guid text
        /// placed inside quotes.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery =
            "UPDATE SMSTemplates SET PracnetEmailSmsTemplateGuid = '{0}' WHERE GUID='{1}'\r\n";

        /// <summary>
        /// The Pracnet counterpart: stores the Medinet GUID ({0}) on the MessageTemplates row whose
        /// GUID is {1}.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery =
            "UPDATE dbo.MessageTemplates SET MedinetEmailSmsTemplateGuid='{0}' WHERE GUID='{1}'\r\n";

        #endregion


        #region Public Function

        /// <summary>
        /// Static, so one count is shared by every instance in the process. The link method saves
        /// both contexts once the count exceeds 100 and then resets it to 0.
        /// </summary>
        public static int nCount = 0;



        /// <summary>
        /// Returns false when either argument is null or either GUID has no row; SingleOrDefault
        /// throws if a GUID matches more than one row. For the flag, subject, body and note,
        /// MixValue gives one value from the two sides and replaceByPracnet. That value is written
        /// to both rows, so the pair agree on those fields afterwards.
        /// </summary>
        public bool LinkEmailSmsTemplateInfo(ILinkingEmailSmsTemplate pracnetObj,
            ILinkingEmailSmsTemplate medinetObj, bool replaceByPracnet)
        {
            if (pracnetObj == null || medinetObj == null) return false;
            try
            {
                var pracnetMessageTemplate =
                    DatabaseConnectionManagement.PracnetContext.MessageTemplates.SingleOrDefault(
                        l => l.GUID == pracnetObj.GUID);
                if (pracnetMessageTemplate == null) return false;
                var medinetSmsTemplate =
                    DatabaseConnectionManagement.MedinetContext.SMSTemplates.SingleOrDefault(
                        l => l.GUID == medinetObj.GUID);
                if (medinetSmsTemplate == null) return false;
                var tmpInValue = DatabaseConnectionManagement.MixValue(pracnetMessageTemplate.IsSMS,
                    medinetSmsTemplate.SMS, replaceByPracnet);
                pracnetMessageTemplate.IsSMS = (bool) tmpInValue;
                medinetSmsTemplate.SMS = (bool) tmpInValue;

                // The Pracnet subject column follows the merged flag just written: Subject for SMS
                // and EmailSubject for email, e.g. a merged true reads and writes Subject.
                var tmpStringValue = DatabaseConnectionManagement.MixValue(
                    pracnetMessageTemplate.IsSMS ? pracnetMessageTemplate.Subject : pracnetMessageTemplate.EmailSubject,
                    medinetSmsTemplate.Subject, replaceByPracnet);
                if (pracnetMessageTemplate.IsSMS)
                {
                    pracnetMessageTemplate.Subject = tmpStringValue;
                }
                else
                {
                    pracnetMessageTemplate.EmailSubject = tmpStringValue;
                }
                medinetSmsTemplate.Subject = tmpStringValue;

                // Medinet keeps SMS and email bodies in separate columns, chosen here by the
                // merged flag, while Pracnet has one Body column for both.
                var medinetPracnetTemplateBody = medinetSmsTemplate.SMS
                    ? medinetSmsTemplate.Template
                    : medinetSmsTemplate.TemplateEmail;

                tmpStringValue = DatabaseConnectionManagement.MixValue(
                    pracnetMessageTemplate.Body, medinetPracnetTemplateBody, replaceByPracnet);
                pracnetMessageTemplate.Body = tmpStringValue;
                if (medinetSmsTemplate.SMS)
                {
                    medinetSmsTemplate.Template = tmpStringValue;
                }
                else
                {
                    medinetSmsTemplate.TemplateEmail = tmpStringValue;
                }

                tmpStringValue = DatabaseConnectionManagement.MixValue(
                    pracnetMessageTemplate.Note, medinetSmsTemplate.Notes, replaceByPracnet);
                pracnetMessageTemplate.Note = tmpStringValue;
                medinetSmsTemplate.Notes = tmpStringValue;
                pracnetMessageTemplate.MedinetEmailSmsTemplateGuid = medinetSmsTemplate.GUID;
                medinetSmsTemplate.PracnetEmailSmsTemplateGuid = pracnetMessageTemplate.GUID;

                // Starting from 0, calls 1 through 101 only increment the count, and the 102nd
                // call saves and resets it. Edits made since the last save stay pending in the
                // contexts until a later call crosses the threshold. Pracnet is saved first, so if
                // the Medinet save throws, the Pracnet changes are already written.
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
        /// Returns true whenever nothing throws, including for a null template, where no procedure
        /// runs.
        /// </summary>
        public bool UpdateEmailSmsTemplateInfo(ILinkingEmailSmsTemplate emailSmsTemplate)
        {
            try
            {
                // The procedure fills this with the linked record's GUID. It goes into the
                // parameter array and is also kept here so its value can be read afterwards.
                var newLinkedObjectGuidOut = new SqlParameter("@NewLinkedObjectGUID", System.Data.SqlDbType.UniqueIdentifier);
                newLinkedObjectGuidOut.Direction = System.Data.ParameterDirection.Output;
                System.Data.SqlClient.SqlParameter[] parameters = CreateLinkingParameters(emailSmsTemplate, newLinkedObjectGuidOut);
                if (parameters != null && parameters.Length > 0)
                {
                    var procedureName = "sp_UpdateMedinetEmailSmsTemplate";
                    // The flag picks the procedure name; LinkingBusinessLayerHelper receives the
                    // same flag and both helpers.
                    if (DatabaseConnectionManagement.IsWorkingWithPracnet == false)
                    {
                        procedureName = "sp_UpdatePracnetEmailSmsTemplate";
                    }
                    LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet, procedureName, DatabaseConnectionManagement.PracnetDatabaseHelper, DatabaseConnectionManagement.MedinetDatabaseHelper, parameters, newLinkedObjectGuidOut);
                    // A DBNull output passes this check, but its ToString is empty, so TryParse
                    // fails and nothing is written back.
                    if (newLinkedObjectGuidOut.Value != null)
                    {
                        Guid outValue = Guid.Empty;
                        if (Guid.TryParse(newLinkedObjectGuidOut.Value.ToString().Trim(), out outValue))
                        {
                            string query = string.Empty;
                            // The returned GUID goes onto this side's row, matched by the
                            // template's own GUID. With the flag set it is the Pracnet row's
                            // MedinetEmailSmsTemplateGuid, otherwise the Medinet row's
                            // PracnetEmailSmsTemplateGuid.
                            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                query = string.Format(UpdatePracnetExternalIdQuery, outValue, emailSmsTemplate.GUID);
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                            }
                            else
                            {
                                query = string.Format(UpdateMedinetExternalIdQuery, outValue, emailSmsTemplate.GUID);
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(query);
                            }
                            // The in-memory template also gets the new link, so the caller sees it
                            // without reloading.
                            emailSmsTemplate.LinkedEmailSmsTemplateGuid = outValue;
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
        #endregion

        #region private function

        /// <summary>
        /// Returns null for a null template, which makes the caller skip the procedure. The output
        /// parameter goes last in the array and is the same object the caller reads after
        /// execution.
        /// </summary>
        private SqlParameter[] CreateLinkingParameters(ILinkingEmailSmsTemplate linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            if (linkingObj == null)
                return null;
            System.Data.SqlClient.SqlParameter[] parameters = new[]
                               {
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedWithObjectGuid",
                                                                           linkingObj.LinkedEmailSmsTemplateGuid),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsSMS", linkingObj.IsSMS),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsHTML", linkingObj.IsHTML),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@Subject", linkingObj.Subject, 255),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@Body", linkingObj.Body, -1),                                   
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@Note", linkingObj.Note, 255),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@EmailSubject", linkingObj.EmailSubject, 500),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@MessageTemplateGroup", linkingObj.MessageTemplateGroup, 50),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@IsDefault", linkingObj.IsDefault),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                                   SqlStoreProcedureCommonMethods.CreateSqlParameter("@Template", linkingObj.Template, -1),
                                   newLinkedObjectGuidOut
                               };
            return parameters;
        }

        #endregion

    }
}

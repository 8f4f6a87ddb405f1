/*
 * Links a Pracnet vaccine code with a Medinet clinic immunisation code. LinkVaccineCodeInfo loads
 * both rows and makes their code and vaccine values identical through
 * DatabaseConnectionManagement.MixValue, guided by replaceByPracnet. It then stores each row's
 * GUID in the other and defers saving the Pracnet and Medinet clinic contexts to a static counter
 * shared across calls. UpdateVaccineCodeInfo runs the update stored procedure for the opposite
 * database through LinkingBusinessLayerHelper. It then writes the GUID the procedure returns into
 * the source row and into the passed object.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

using Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterUtils;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    public class LinkingVaccineCodeBusiness : ILinkingVaccineCodeBusiness
    {
        /// <summary>
        /// The GUID from the stored procedure fills the first placeholder and the source row's GUID
        /// the second.
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = "UPDATE CN_IMMUNISATION_CODE SET PracnetVaccineCodeGuid = '{0}' WHERE IMMUNISATIONCODEGUID='{1}'\r\n";
        private const string UpdatePracnetExternalIdQuery = "UPDATE dbo.VaccineCodes SET MedinetVaccineCodeGuid='{0}' WHERE GUID='{1}'\r\n";
        /// <summary>
        /// Separate from the user-patient counter, so vaccine-code saves batch independently.
        /// </summary>
        public static int nCount = 0;
        /// <summary>
        /// Returns false when either argument is null or either row is missing, with nothing
        /// changed; SingleOrDefault throws if a GUID matches more than one row.
        /// </summary>
        public bool LinkVaccineCodeInfo(ILinkingVaccineCode pracnetObj, ILinkingVaccineCode medinetObj, bool replaceByPracnet)
        {
            if (pracnetObj == null || medinetObj == null)
            {
                return false;
            }
            try
            {
                //Get objects from database to update
                var pracnetVaccineCode = DatabaseConnectionManagement.PracnetContext.VaccineCodes.SingleOrDefault(l => l.GUID == pracnetObj.GUID);
                if (pracnetVaccineCode == null)
                {
                    return false;
                }
                var medinetVaccineCode = DatabaseConnectionManagement.MedinetClinicContext.CN_IMMUNISATION_CODE.SingleOrDefault(l => l.IMMUNISATIONCODEGUID == medinetObj.GUID);
                if (medinetVaccineCode == null)
                {
                    return false;
                }

                // MixValue receives both current values and the direction flag, and its single
                // result is written to both rows. The Pracnet Code pairs with HIC_CODE, and later
                // Vaccine with TYPE.
                string resultCode = DatabaseConnectionManagement.MixValue(pracnetVaccineCode.Code, medinetVaccineCode.HIC_CODE, replaceByPracnet);
                pracnetVaccineCode.Code   = resultCode;
                medinetVaccineCode.HIC_CODE = resultCode;

                string resultVaccine     = DatabaseConnectionManagement.MixValue(pracnetVaccineCode.Vaccine, medinetVaccineCode.TYPE, replaceByPracnet);
                pracnetVaccineCode.Vaccine = resultVaccine;
                medinetVaccineCode.TYPE    = resultVaccine;

                // update link guid
                pracnetVaccineCode.MedinetVaccineCodeGuid = medinetVaccineCode.IMMUNISATIONCODEGUID;
                // Each row now holds the other's GUID, which marks the pair as linked.
                medinetVaccineCode.PracnetVaccineCodeGuid = pracnetVaccineCode.GUID;

                // Commit
                if (nCount > 100)
                {
                    // Same batching as the user-patient link: the 102nd call after a reset saves
                    // both contexts, including every change pending since the last save, Pracnet
                    // first.
                    DatabaseConnectionManagement.PracnetContext.SaveChanges();
                    DatabaseConnectionManagement.MedinetClinicContext.SaveChanges();
                    nCount = 0;
                }
                else
                {
                    nCount = nCount + 1;
                }
                // True means reconciled in the contexts, not yet saved.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A null vaccineCode yields a null parameter array, so the method returns true without
        /// touching either database.
        /// </summary>
        public bool UpdateVaccineCodeInfo(ILinkingVaccineCode vaccineCode)
        {
            try
            {
                var newLinkedObjectGuidOut = new SqlParameter("@NewLinkedObjectGUID", System.Data.SqlDbType.UniqueIdentifier) { Direction = System.Data.ParameterDirection.Output };

                // Get all parameters
                var paramObjs = CreateLinkingParameters(vaccineCode, newLinkedObjectGuidOut);
                if (paramObjs == null || paramObjs.Length <= 0)
                {
                    return true;
                }

                // IsWorkingWithPracnet true makes Pracnet the source and runs the Medinet-updating
                // procedure; otherwise the Pracnet one runs.
                var sqlStoreProcedureName = "sp_UpdateMedinetVaccineCode";
                if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    sqlStoreProcedureName = "sp_UpdatePracnetVaccineCode";
                }

                // The Medinet side here is the clinical database helper, not the one used for
                // user-patients.
                LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet, sqlStoreProcedureName, DatabaseConnectionManagement.PracnetDatabaseHelper, DatabaseConnectionManagement.MedinetClinicalDatabaseHelper, paramObjs, newLinkedObjectGuidOut);

                // Update the new id of the linked object.
                if (newLinkedObjectGuidOut.Value != null)
                {
                    Guid outputValue = Guid.Empty;
                    // An output left as DBNull turns into an empty string, fails TryParse and
                    // changes nothing.
                    if (Guid.TryParse(newLinkedObjectGuidOut.Value.ToString().Trim(), out outputValue))
                    {
                        string sqlString = string.Empty;

                        if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                        {
                            // The returned GUID goes to the source side's row, identified by the
                            // passed code's own GUID.
                            sqlString = string.Format(UpdatePracnetExternalIdQuery, outputValue, vaccineCode.GUID);
                            DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(sqlString);
                        }
                        else
                        {
                            sqlString = string.Format(UpdateMedinetExternalIdQuery, outputValue, vaccineCode.GUID);
                            DatabaseConnectionManagement.MedinetClinicalDatabaseHelper.ExecNonQuery(sqlString);
                        }
                        // The caller's object now carries the link GUID.
                        vaccineCode.LinkedVaccineCodeGuid = outputValue;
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
        /// Create parameters for update Link
        /// </summary>
        /// <param name="linkingObj">Linking VaccineCode object</param>
        /// <param name="newLinkedObjectGuidOut">Output parameter for new LinkID</param>
        /// <returns>Array of parameters</returns>
        private SqlParameter[] CreateLinkingParameters(ILinkingVaccineCode linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            // Returns null only for a null object. The caller's output parameter instance ends the
            // array, so its value is readable through the caller's reference after execution.
            return linkingObj == null ? null
            : new[]
            {
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedVaccineCodeGuid", linkingObj.LinkedVaccineCodeGuid),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@VaccineName", linkingObj.Name, 50),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@VaccineCode", linkingObj.Code, 10),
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

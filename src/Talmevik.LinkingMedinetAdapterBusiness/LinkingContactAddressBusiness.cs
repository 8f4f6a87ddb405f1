/*
 * Keeps a contact address in Pracnet and its counterpart in Medinet linked through a stored
 * procedure and plain SQL updates. UpdateContactAddressInfo builds the procedure's parameters with
 * CreateLinkingParameters and picks the procedure for the system that is not current. When the
 * procedure hands back a new linked GUID, the method writes it into the current system's address
 * row and into the passed object. In Pracnet mode it then checks for a deletion date, and if one
 * is set, it clears the stored Medinet link both in the database and on the object. The three SQL
 * templates are filled with string.Format and run through the database helpers.
 */
using System;
using System.Data.SqlClient;
using Talmevik.Common.Utils;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterUtils;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// The contact address linking business.
    /// </summary>
    public class LinkingContactAddressBusiness : ILinkingContactAddressBusiness
    {
        /// <summary>
        /// The update medinet external query id
        /// </summary>
        private const string UpdateMedinetExternalIdQuery = "UPDATE TContactAddress SET PracnetContactAddressGuid = '{0}' " +
                                                            "WHERE AddressGUID='{1}'\r\n";

        /// <summary>
        /// The update practcet external query id
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = "UPDATE dbo.ContactAddresses SET MedinetContactAddressGuid='{0}'" +
                                                            " WHERE GUID='{1}'\r\n";

        /// <summary>
        /// The query that removes the medinet link of a deleted contact address
        /// </summary>
        private const string RemoveMedinetDeletedLinkedObject = "UPDATE [ContactAddresses] SET [MedinetContactAddressGuid]=NULL " +
                                                                "WHERE GUID='{0}'\r\n";

        #region ILinkingContactAddressBusiness Members
        /// <summary>
        /// Updates the contact address information.
        /// </summary>
        /// <param name="contactAddress">The contact address.</param>
        /// <returns></returns>
        public bool UpdateContactAddressInfo(ILinkingContactAddress contactAddress)
        {
            try
            {
                // Create output parameter
                var newLinkedObjectGuidOut = new SqlParameter("@NewLinkedObjectGUID", System.Data.SqlDbType.UniqueIdentifier)
                                                      {
                                                          Direction = System.Data.ParameterDirection.Output
                                                      };
                // The output parameter is created here and passed into CreateLinkingParameters, so
                // the instance whose Value is read below is the one the procedure fills.
                SqlParameter[] linkingParameters = CreateLinkingParameters(contactAddress, newLinkedObjectGuidOut);
                if (linkingParameters != null && linkingParameters.Length > 0)
                {
                    // Pracnet mode calls the Medinet procedure and Medinet mode calls the Pracnet
                    // one, so the procedure always updates the other system.
                    string storeProcedureName = "sp_UpdateMedinetContactAddress";
                    if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                        storeProcedureName = "sp_UpdatePracnetContactAddress";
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
                        // An output left as SQL NULL, or any value that is not a GUID, fails
                        // TryParse, and then neither the database row nor the object is touched.
                        if (Guid.TryParse(newLinkedObjectGuidOut.Value.ToString().Trim(), out result))
                        {
                            string query = string.Empty;
                            if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                            {
                                // In Pracnet mode the new GUID is stored in
                                // MedinetContactAddressGuid of the ContactAddresses row whose GUID
                                // is this address's.
                                query = string.Format(UpdatePracnetExternalIdQuery, result, contactAddress.GUID);
                                // use pracnet database helper to update the record
                                DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(query);
                            }
                            else
                            {
                                // In Medinet mode the write-back goes to TContactAddress, matching
                                // on AddressGUID and setting PracnetContactAddressGuid.
                                query = string.Format(UpdateMedinetExternalIdQuery, result, contactAddress.GUID);
                                // use medinet database helper to update the record
                                DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(query);
                            }
                            // Update entity model
                            contactAddress.LinkedContactAddressGuid = result;
                        }
                    }
                }
                // The unlink step runs after the write-back, so in Pracnet mode a deleted address
                // ends with no Medinet link even if the procedure has just returned one; Medinet
                // mode skips this step.
                if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    if(contactAddress.DeletedDate.HasValue)
                    {
                        // if a contact address in Pracnet is deleted, break the link
                        var removeLinkQuery = "\r\n" + string.Format(RemoveMedinetDeletedLinkedObject, contactAddress.GUID); 
                        // The query sets MedinetContactAddressGuid to NULL on the Pracnet
                        // ContactAddresses row with this address's GUID.
                        DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(removeLinkQuery);
                        // The object is brought in line with the database, overwriting any GUID
                        // assigned by the write-back above.
                        contactAddress.LinkedContactAddressGuid = null;
                    }
                }
                // True is returned once the procedure and any write-back or unlink have run;
                // failures reach the caller only as exceptions.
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
        private SqlParameter[] CreateLinkingParameters(ILinkingContactAddress linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            // Null input returns null rather than an empty array; the caller's check skips the
            // procedure for both.
            if (linkingObj == null)
                return null;
            // Text fields carry a size as the third argument, for example 6 for Postcode and 255
            // for StreetAddress and Note. LinkedContactGUID sends the owning contact's link
            // alongside the address's own GUID, and the output parameter is appended last.
            return new[]{
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedWithObjectGuid", linkingObj.LinkedContactAddressGuid),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@StreetAddress", linkingObj.StreetAddress, 255),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Postcode", linkingObj.Postcode, 6),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Suburb", linkingObj.Suburb, 50),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@State", linkingObj.State, 50),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@Note", linkingObj.Note, 255),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@DefaultUse", linkingObj.DefaultUse),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedContactGUID", linkingObj.LinkedContactGUID),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.CreatedDate),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                                newLinkedObjectGuidOut
                            };
        }
        #endregion
    }
}

/*
 * Keeps security user records in the Pracnet and Medinet databases paired and consistent, using
 * the shared contexts and SQL helpers held on DatabaseConnectionManagement. LinkSecurityUserInfo
 * merges one matched pair through the entity contexts and writes each record's GUID into the
 * other. It saves only when the static nCount passes 100, so earlier merges stay pending in the
 * contexts until a later call flushes them. LoadLinkingSecurityUsers reads SecurityUserView from
 * either database, and UpdateLinkingSecurityUsers writes the linked GUIDs back as one batched
 * statement per database. UpdateSecurityUserInfo pushes a single user through a stored procedure
 * whose parameters come from CreateLinkingParameters, then records the counterpart GUID it
 * returns.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterUtils;

#endregion


namespace Talmevik.LinkingMedinetAdapterBusiness
{
    /// <summary>
    /// The security user linking business.
    /// </summary>
    public class LinkingUserBusiness : ILinkingSecurityUserBusiness
    {
        /// <summary>
        /// The n count.
        /// </summary>
        public static int nCount;

        #region Constants

        /// <summary>
        /// In order to change the hardcoded value.
        /// </summary>
        private const string UpdateMedinetSecurityLinkedGuidQueryTemplate =
            "UPDATE TSecurityUser SET PracnetUserGuid = {0} WHERE userGUID='{1}'\r\n";

        /// <summary>
        /// Used by UpdateLinkingSecurityUsers, as is the Medinet template above. {0} receives
        /// either a quoted GUID or the bare word NULL, and {1} receives the user's GUID. The
        /// trailing line break keeps statements apart when many formatted copies are joined into
        /// one batch.
        /// </summary>
        private const string UpdatePracnetSecurityLinkedGuidQueryTemplate =
            "UPDATE dbo.SecurityUsers SET MedinetUserGuid={0} WHERE GUID='{1}'\r\n";

        /// <summary>
        /// Update pracnet security user query
        /// </summary>
        private const string UpdatePracnetExternalIdQuery =
            "UPDATE SecurityUsers SET [MedinetUserGuid]='{0}' WHERE GUID='{1}'";
        /// <summary>
        /// Update medinet security user query
        /// </summary>
        private const string UpdateMedinetExternalIdQuery =
            "UPDATE TSecurityUser SET [PracnetUserGuid]='{0}' WHERE userGUID='{1}'";

        #endregion


        #region Methods
        /// <summary>
        /// The link security user info.
        /// </summary>
        /// <param name="pracnetObj">
        /// The pracnet obj.
        /// </param>
        /// <param name="medinetObj">
        /// The medinet obj.
        /// </param>
        /// <param name="replaceByPracnet">
        /// Whether the pracnet values take precedence.
        /// </param>
        /// <returns>
        /// The link security user info.
        /// </returns>
        public bool LinkSecurityUserInfo(
            ILinkingSecurityUser pracnetObj, ILinkingSecurityUser medinetObj, bool replaceByPracnet)
        {
            // A missing input returns false before either database is queried.
            if (pracnetObj == null || medinetObj == null)
            {
                return false;
            }

            // get Pracnet record
            try
            {
                // SingleOrDefault returns null when no row has this GUID, which gives false. It
                // throws if more than one row matches, and that exception reaches the caller
                // through the catch below.
                var pracnetUser =
                    DatabaseConnectionManagement.PracnetContext.SecurityUsers.SingleOrDefault(
                        l => l.GUID == pracnetObj.GUID);
                if (pracnetUser == null)
                {
                    return false;
                }

                // get Medinet user
                var medinetUser =
                    DatabaseConnectionManagement.MedinetContext.TSecurityUsers.SingleOrDefault(
                        l => l.userGUID == medinetObj.GUID);
                if (medinetUser == null)
                {
                    return false;
                }

                // work with value
                string userName = DatabaseConnectionManagement.MixValue(
                    pracnetUser.UserName, medinetUser.user_name, replaceByPracnet);
                // MixValue picks between the Pracnet and Medinet values according to
                // replaceByPracnet. Writing the result to both records leaves the pair holding the
                // same user name, and the same pattern repeats for each field below.
                pracnetUser.UserName = userName;
                medinetUser.user_name = userName;

                // The password is merged the same way and copied as-is to both sides.
                string password = DatabaseConnectionManagement.MixValue(
                    pracnetUser.Password, medinetUser.user_pwd, replaceByPracnet);
                pracnetUser.Password = password;
                medinetUser.user_pwd = password;

                string fullName = DatabaseConnectionManagement.MixValue(
                    pracnetUser.FullName, medinetUser.user_full_name, replaceByPracnet);
                pracnetUser.FullName = fullName;
                medinetUser.user_full_name = fullName;

                string description = DatabaseConnectionManagement.MixValue(
                    pracnetUser.Description, medinetUser.user_description, replaceByPracnet);
                pracnetUser.Description = description;
                medinetUser.user_description = description;

                // The merged access type is cast to byte before being stored on both records. The
                // role logic below reads this merged value, not the one Medinet had before.
                var accessPatientsType = DatabaseConnectionManagement.MixValue(
                    pracnetUser.AccessPatientsType, medinetUser.AccessPatientsType, replaceByPracnet);
                pracnetUser.AccessPatientsType = (byte)accessPatientsType;
                medinetUser.AccessPatientsType = (byte)accessPatientsType;

                // find Limited Patients role in medinet system
                var limitedPatientRole =
                    DatabaseConnectionManagement.MedinetContext.TSecurityRoles.FirstOrDefault(x =>
                                                                                              x.role_name == "Limited Patients");
                // The role is looked up by its name. If Medinet has no role called "Limited
                // Patients", the user's role memberships are left untouched.
                if (limitedPatientRole != null)
                {
                    // find relationship between medinet user and Limited Patients role
                    var medinetUserRole = DatabaseConnectionManagement.MedinetContext.TSecurityUserRoles.FirstOrDefault(
                        x => x.userGUID == medinetUser.userGUID && x.roleGUID == limitedPatientRole.roleGUID);

                    // if access to all patients, remove the link to Limited Patients role
                    if (medinetUser.AccessPatientsType == 0)
                    {
                        // The membership row is removed only when one exists, so a type-0 user
                        // without the role needs no change.
                        if (medinetUserRole != null)
                        {
                            DatabaseConnectionManagement.MedinetContext.TSecurityUserRoles.Remove(medinetUserRole);
                        }
                    }

                    // if all prefered limited but not link to Limited Patients role
                    else if (medinetUser.AccessPatientsType == 2 && medinetUserRole == null)
                    {
                        // A row is added only for type 2 with no existing membership, using a new
                        // GUID as its key. For example, type 1, or type 2 that already has the
                        // row, changes nothing.
                        medinetUserRole = new TSecurityUserRole
                        {
                            user_roleGUID = Guid.NewGuid(),
                            userGUID = medinetUser.userGUID,
                            roleGUID = limitedPatientRole.roleGUID
                        };
                        DatabaseConnectionManagement.MedinetContext.TSecurityUserRoles.Add(medinetUserRole);
                    }
                }

                // The domain user GUID is merged like the text fields. The Guid? cast lets a null
                // result clear the value on both sides.
                var domainUserGuid =
                    DatabaseConnectionManagement.MixValue(
                        pracnetUser.DomainUserGuid, medinetUser.DomainUserGuid, replaceByPracnet);
                pracnetUser.DomainUserGuid = (Guid?)domainUserGuid;
                medinetUser.DomainUserGuid = (Guid?)domainUserGuid;

                #region ContactGUID

                // Each system refers to the contact by its own key: Pracnet uses ContactGUID and
                // Medinet uses referGUID. When only Pracnet has a contact, Medinet receives that
                // contact's MedinetContactGuid. If the Contact navigation is null, nothing is
                // copied.
                if (pracnetUser.ContactGUID != null && medinetUser.referGUID == null)
                {
                    if (pracnetUser.Contact != null)
                    {
                        medinetUser.referGUID = pracnetUser.Contact.MedinetContactGuid;
                    }
                }
                else if (pracnetUser.ContactGUID == null && medinetUser.referGUID != null)
                {
                    // This is the mirror case: only Medinet has a contact, so Pracnet receives the
                    // TContact's PracnetContactGuid, provided TContact is present.
                    if (medinetUser.TContact != null)
                    {
                        pracnetUser.ContactGUID = medinetUser.TContact.PracnetContactGuid;
                    }
                }
                else if (pracnetUser.ContactGUID != null && medinetUser.referGUID != null)
                {
                    // When both sides have a contact, replaceByPracnet decides which direction
                    // wins. When neither side has one, no branch runs and both stay empty.
                    if (replaceByPracnet)
                    {
                        if (pracnetUser.Contact != null)
                        {
                            medinetUser.referGUID = pracnetUser.Contact.MedinetContactGuid;
                        }
                    }
                    else
                    {
                        if (medinetUser.TContact != null)
                        {
                            pracnetUser.ContactGUID = medinetUser.TContact.PracnetContactGuid;
                        }
                    }
                }

                #endregion

                // The cross-link GUIDs are set on every successful call, so each record points at
                // its partner whatever else changed.
                pracnetUser.MedinetUserGuid = medinetUser.userGUID;
                medinetUser.PracnetUserGuid = pracnetUser.GUID;

                // Starting from 0, calls 1 to 101 only raise nCount, reaching 101, and call 102
                // saves and resets it. Changes from a run of 101 or fewer calls are not saved by
                // this method. Pracnet is saved before Medinet, so if the Medinet save throws, the
                // Pracnet changes are already stored.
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

                // True means the pair was found and merged, even if the changes are still pending
                // in the contexts.
                return true;
            }
            catch (Exception ex)
            {
                // No exception is turned into false; the caller receives it.
                throw ex;
            }
        }

        /// <summary>
        /// The load linking security users.
        /// </summary>
        /// <param name="isPracnet">
        /// The is pracnet.
        /// </param>
        /// <returns>
        /// The load linking security users.
        /// </returns>
        public IList<ILinkingSecurityUserView> LoadLinkingSecurityUsers(bool isPracnet)
        {
            // The reader is declared outside the try so that the finally block can close it.
            SqlDataReader sqlDataReaderResults = null;
            try
            {
                // define sql query
                string sqlQuery = "Select * from SecurityUserView";

                // The same view name is queried on whichever database is chosen; only its column
                // names differ between the two systems.
                if (isPracnet)
                {
                    sqlDataReaderResults =
                        DatabaseConnectionManagement.PracnetDatabaseHelper.ExecDataReader(sqlQuery);
                }
                else
                {
                    sqlDataReaderResults =
                        DatabaseConnectionManagement.MedinetDatabaseHelper.ExecDataReader(sqlQuery);
                }

                var result = new List<ILinkingSecurityUserView>();

                // read result from SecurityUserView view
                while (sqlDataReaderResults.Read())
                {
                    // The current row is read through IDataRecord by column name.
                    IDataRecord dr = sqlDataReaderResults;

                    string strProfileGuid = string.Empty;
                    string userName = string.Empty;
                    string strLinkedUserGuid = string.Empty;
                    if (isPracnet)
                    {
                        // Pracnet names its columns GUID, UserName and MedinetUserGuid. A database
                        // null in the linked column becomes an empty string through
                        // DBNull.ToString.
                        strProfileGuid = dr["GUID"].ToString();
                        userName = dr["UserName"].ToString();
                        strLinkedUserGuid = dr["MedinetUserGuid"].ToString();
                    }
                    else
                    {
                        // Medinet names the same data userGUID, user_name and PracnetUserGuid.
                        strProfileGuid = dr["userGUID"].ToString();
                        userName = dr["user_name"].ToString();
                        strLinkedUserGuid = dr["PracnetUserGuid"].ToString();
                    }

                    // Rows whose own GUID is empty or fails to parse are skipped and do not appear
                    // in the result.
                    if (!string.IsNullOrEmpty(strProfileGuid))
                    {
                        Guid profileGuid = Guid.Empty;
                        if (Guid.TryParse(strProfileGuid, out profileGuid))
                        {
                            Guid? linkedUserGuid = null;
                            // An empty or unparsable linked GUID leaves LinkedWithUserGuid null,
                            // but the row is still kept. For example, a row whose linked column is
                            // NULL is returned as unlinked.
                            if (!string.IsNullOrEmpty(strLinkedUserGuid))
                            {
                                Guid validGuid = Guid.Empty;
                                if (Guid.TryParse(strLinkedUserGuid, out validGuid))
                                {
                                    linkedUserGuid = validGuid;
                                }
                            }

                            var securityObj = new LinkingSecurityUserView
                                {
                                    GUID = profileGuid,
                                    UserName = userName,
                                    LinkedWithUserGuid = linkedUserGuid
                                };
                            result.Add(securityObj);
                        }
                    }
                }

                // The reader is closed here on success; the finally block also closes it when
                // reading throws.
                sqlDataReaderResults.Close();
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The null check covers an ExecDataReader call that threw before any reader was
                // assigned.
                if (sqlDataReaderResults != null)
                {
                    sqlDataReaderResults.Close();
                }
            }
        }

        /// <summary>
        /// The update linking security users.
        /// </summary>
        /// <param name="pracnetUsers">
        /// The pracnet users.
        /// </param>
        /// <param name="medinetUsers">
        /// The medinet users.
        /// </param>
        public void UpdateLinkingSecurityUsers(
            IList<ILinkingSecurityUserView> pracnetUsers, IList<ILinkingSecurityUserView> medinetUsers)
        {
            // batch execute it for pracnet
            if (pracnetUsers != null && pracnetUsers.Any())
            {
                // One statement is appended per user, so two users give two UPDATE lines that are
                // sent together in a single ExecNonQuery call.
                string sqlUpdateQueryPracnetUser = string.Empty;
                foreach (var user in pracnetUsers)
                {
                    // A null link produces the unquoted word NULL, which clears MedinetUserGuid; a
                    // set link is wrapped in quotes as a GUID literal.
                    sqlUpdateQueryPracnetUser += string.Format(UpdatePracnetSecurityLinkedGuidQueryTemplate,
                                                               user.LinkedWithUserGuid != null
                                                                   ? "'" + user.LinkedWithUserGuid.Value + "'"
                                                                   : "NULL", user.GUID);
                }

                // For a non-empty list the batch text always has content, so the database call
                // runs.
                if (!string.IsNullOrEmpty(sqlUpdateQueryPracnetUser))
                {
                    DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(sqlUpdateQueryPracnetUser);
                }
            }

            // batch execute it for medinet
            if (medinetUsers != null && medinetUsers.Any())
            {
                string sqlUpdateQueryMedinetUser = string.Empty;
                foreach (var user in medinetUsers)
                {
                    // The Medinet list updates PracnetUserGuid in TSecurityUser, in the same way
                    // as the Pracnet batch above.
                    sqlUpdateQueryMedinetUser += string.Format(UpdateMedinetSecurityLinkedGuidQueryTemplate,
                                                               user.LinkedWithUserGuid != null
                                                                   ? "'" + user.LinkedWithUserGuid.Value + "'"
                                                                   : "NULL", user.GUID);
                }

                if (!string.IsNullOrEmpty(sqlUpdateQueryMedinetUser))
                {
                    DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(sqlUpdateQueryMedinetUser);
                }
            }
        }



        /// <summary>
        /// The update security user info.
        /// </summary>
        /// <param name="user">
        /// The security user.
        /// </param>
        /// <returns>
        /// The update security user info.
        /// </returns>
        public bool UpdateSecurityUserInfo(ILinkingSecurityUser user)
        {
            try
            {
                // This output parameter receives the GUID of the counterpart record from the
                // stored procedure. The same object is placed in the parameter array, so its Value
                // can be read after execution.
                SqlParameter externalSecurityUserGuidOut = new SqlParameter(
                    "@NewExternalSecurityUserGUID", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };

                SqlParameter[] sqlParameters = CreateLinkingParameters(user, externalSecurityUserGuidOut);
                // CreateLinkingParameters returns null only for a null user. That case reports
                // true without any database work.
                if (sqlParameters == null || sqlParameters.Length == 0)
                {
                    return true;
                }

                // The procedure named for the other system is chosen: working with Pracnet runs
                // the Medinet update, and working with Medinet runs the Pracnet one.
                string storeProc = "sp_UpdateMedinetSecurityUser";
                if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    storeProc = "sp_UpdatePracnetSecurityUser";
                }

                // execute store prodcedure
                LinkingBusinessLayerHelper.UpdateLinkingRecordDatabase(
                    DatabaseConnectionManagement.IsWorkingWithPracnet, storeProc,
                    DatabaseConnectionManagement.PracnetDatabaseHelper, DatabaseConnectionManagement.MedinetDatabaseHelper,
                    sqlParameters, externalSecurityUserGuidOut);

                // If the procedure sets no GUID, the value's text does not parse and nothing more
                // is written.
                if (externalSecurityUserGuidOut.Value != null)
                {
                    Guid newExternalGuid = Guid.Empty;
                    if (Guid.TryParse(externalSecurityUserGuidOut.Value.ToString().Trim(), out newExternalGuid))
                    {
                        string execQuery = string.Empty;
                        // The returned GUID is written into the working system's own record, so
                        // that record points at its counterpart.
                        if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                        {
                            execQuery = string.Format(
                                UpdatePracnetExternalIdQuery, newExternalGuid, user.GUID);
                            
                            DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(execQuery);
                        }
                        else
                        {
                            execQuery = string.Format( 
                                UpdateMedinetExternalIdQuery, newExternalGuid, user.GUID);
                           
                            DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(execQuery);
                        }

                        // The in-memory user also gets the new link, so the caller sees it without
                        // reloading.
                        user.LinkedUserGuid = newExternalGuid;
                    }
                }

                // True is returned whether or not a counterpart GUID came back.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The create linking parameters.
        /// </summary>
        /// <param name="linkingObj">
        /// The security user.
        /// </param>
        /// <param name="externalSecurityUserGuidOut">
        /// The output parameter for the new external security user guid.
        /// </param>
        /// <returns>
        /// The stored procedure parameters.
        /// </returns>
        private SqlParameter[] CreateLinkingParameters(
            ILinkingSecurityUser linkingObj, SqlParameter externalSecurityUserGuidOut)
        {
            // Returning null here lets UpdateSecurityUserInfo treat a null user as nothing to do.
            if (linkingObj == null)
            {
                return null;
            }

            // Parameter names must match those the stored procedures expect. RoleNames is passed
            // with an explicit SqlDbType.VarChar, and the output parameter goes in last as the
            // same object the caller holds.
            var parameters = new[]
                {
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@LinkCode", linkingObj.LinkCode, 1),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@LinkedUserGuid", linkingObj.LinkedUserGuid),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@UserName", linkingObj.UserName, 50),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@Password", linkingObj.Password, 50),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@FullName", linkingObj.FullName, 255),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@Description", linkingObj.Description, 255),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@LinkedContactGUID", linkingObj.LinkedContactGUID),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@LastLogonDate", linkingObj.LastLogonDate), 
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@CreatedDate", linkingObj.RecordCreatedDate),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),

                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@DeletedDate", linkingObj.DeletedDate),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@AccessPatientsType", linkingObj.AccessPatientsType),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@UpdatedDate", linkingObj.UpdatedDate),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@UpdatedGUID", linkingObj.UpdatedGUID),
                        SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                    SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@RoleNames", linkingObj.RoleNames, SqlDbType.VarChar),
                        SqlStoreProcedureCommonMethods.CreateSqlParameter(
                        "@DomainUserGuid", linkingObj.DomainUserGuid),
                    externalSecurityUserGuidOut
                };
            // The array always holds every parameter, including the output parameter, so it is
            // never empty.
            return parameters;
        }
        #endregion
    }
}

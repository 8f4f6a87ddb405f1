/*
 * Links a Pracnet user-patient row with its Medinet TDoctorPatient counterpart in two ways.
 * LinkUserPatientInfo loads both rows through the two entity contexts and reconciles their user
 * and patient references in the direction replaceByPracnet selects. It then stores each row's GUID
 * in the other and leaves the changes pending until a static counter, shared across calls,
 * triggers a save of both contexts. UpdateUserPatientInfo instead runs an update stored procedure
 * against the database opposite the one IsWorkingWithPracnet names. It then writes the GUID that
 * procedure returns into the source row and into the passed object.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;

using Talmevik.LinkingMedinetAdapterCore;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.LinkingMedinetAdapterUtils;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    public class LinkingUserPatientBusiness : ILinkingUserPatientBusiness
    {
        /// <summary>
        /// Both templates take the GUID returned by the stored procedure as the first value and the
        /// source row's own GUID as the second, and are filled with string.Format.
        /// </summary>
        private const string UpdatePracnetExternalIdQuery = "UPDATE [SecurityUserPatients] SET [MedinetUserPatientGuid]='{0}' WHERE GUID='{1}'";
        private const string UpdateMedinetExternalIdQuery = "UPDATE [TDoctorPatient] SET [PracnetUserPatientGuid]='{0}' WHERE Guid='{1}'";
        /// <summary>
        /// Static, so every instance and call shares it; it counts links made since the last save
        /// of both contexts.
        /// </summary>
        public static int nCount = 0;
        /// <summary>
        /// Returns false when either argument is null or either row is not found, with nothing
        /// changed. When replaceByPracnet is true, Pracnet references overwrite Medinet's; when
        /// false, existing Medinet references flow back to Pracnet. An empty Medinet reference is
        /// always filled from Pracnet.
        /// </summary>
        public bool LinkUserPatientInfo(ILinkingUserPatient pracnetObj, ILinkingUserPatient medinetObj, bool replaceByPracnet)
        {
            if (pracnetObj == null || medinetObj == null)
            {
                return false;
            }
            try
            {
                //Get objects from database to update
                var pracnetUserPatient = DatabaseConnectionManagement.PracnetContext.SecurityUserPatients.SingleOrDefault(l => l.GUID == pracnetObj.GUID);
                // SingleOrDefault throws if more than one row carries the GUID; no match ends the
                // method with false.
                if (pracnetUserPatient == null)
                {
                    return false;
                }
                var medinetUserPatient = DatabaseConnectionManagement.MedinetContext.TDoctorPatients.SingleOrDefault(l => l.Guid == medinetObj.GUID);
                if (medinetUserPatient == null)
                {
                    return false;
                }

                // update user
                if (medinetUserPatient.UserGuid == null)
                {
                    // Medinet has no user yet, so it is filled from the Pracnet user's
                    // MedinetUserGuid whatever replaceByPracnet says. If that Pracnet user is not
                    // found, UserGuid stays null.
                    var user = DatabaseConnectionManagement.PracnetContext.SecurityUsers.FirstOrDefault(x => x.GUID == pracnetUserPatient.SecurityUserGUID);
                    if (user != null)
                    {
                        medinetUserPatient.UserGuid = user.MedinetUserGuid;
                    }
                }
                else if (replaceByPracnet)
                {
                    // Pracnet wins: the Medinet reference is overwritten even with null when the
                    // Pracnet user has no MedinetUserGuid, and the access type is copied only when
                    // a Medinet user matches.
                    var user = DatabaseConnectionManagement.PracnetContext.SecurityUsers.FirstOrDefault(x => x.GUID == pracnetUserPatient.SecurityUserGUID);
                    if (user != null)
                    {
                        medinetUserPatient.UserGuid = user.MedinetUserGuid;
                        if (medinetUserPatient.UserGuid != null)
                        {
                            var userMedinet = DatabaseConnectionManagement.MedinetContext.TSecurityUsers.FirstOrDefault(x => x.userGUID == medinetUserPatient.UserGuid);
                            if (userMedinet != null)
                            {
                                userMedinet.AccessPatientsType = user.AccessPatientsType;
                                // check role for medinet limit patient only
                                var roleMedi = DatabaseConnectionManagement.MedinetContext.TSecurityRoles.FirstOrDefault(x => x.role_name == "Limited Patients");
                                // The copied AccessPatientsType drives membership of the Medinet
                                // role named Limited Patients. A value of 0 removes the user's
                                // link to it, 2 adds one if missing, and any other value leaves
                                // the link unchanged. Nothing role-related happens when no role
                                // has that name.
                                if (roleMedi != null)
                                {
                                    var userRoleMedi = DatabaseConnectionManagement.MedinetContext.TSecurityUserRoles.FirstOrDefault(x => x.userGUID == userMedinet.userGUID && x.roleGUID == roleMedi.roleGUID);
                                    if (userMedinet.AccessPatientsType == 0)
                                    {
                                        // remove role link
                                        if (userRoleMedi != null)
                                        {
                                            DatabaseConnectionManagement.MedinetContext.TSecurityUserRoles.Remove(userRoleMedi);
                                        }
                                    }
                                    else if (userMedinet.AccessPatientsType == 2)
                                    {
                                        if (userRoleMedi == null)
                                        {
                                            // The new link row gets a fresh GUID and is only added
                                            // to the context; like the removal above, it reaches
                                            // the database with the next batched save.
                                            userRoleMedi = new TSecurityUserRole();
                                            userRoleMedi.user_roleGUID = Guid.NewGuid();
                                            userRoleMedi.userGUID = userMedinet.userGUID;
                                            userRoleMedi.roleGUID = roleMedi.roleGUID;
                                            DatabaseConnectionManagement.MedinetContext.TSecurityUserRoles.Add(userRoleMedi);
                                            // add role link
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Medinet wins: the Medinet user's PracnetUserGuid replaces the Pracnet row's
                    // SecurityUserGUID, and that Medinet user's access type is copied to the
                    // Pracnet user. If the Medinet user has no Pracnet GUID, the Pracnet row keeps
                    // its current user.
                    var user = DatabaseConnectionManagement.MedinetContext.TSecurityUsers.FirstOrDefault(x => x.userGUID == medinetUserPatient.UserGuid);
                    if (user != null)
                    {
                        if (user.PracnetUserGuid != null)
                        {
                            pracnetUserPatient.SecurityUserGUID = user.PracnetUserGuid.Value;
                            // update access patient type in pracnet
                            var userPracnet = DatabaseConnectionManagement.PracnetContext.SecurityUsers.FirstOrDefault(x => x.GUID == pracnetUserPatient.SecurityUserGUID);
                            userPracnet.AccessPatientsType = user.AccessPatientsType;

                        }
                    }
                }

                
                // update patient
                if (medinetUserPatient.PatientGuid == null)
                {
                    // Patient references follow the same three cases as the user. OfType<Patient>
                    // limits the search to contacts of the Patient type.
                    var patient = DatabaseConnectionManagement.PracnetContext.Contacts.OfType<Patient>().FirstOrDefault(x => x.GUID == pracnetUserPatient.PatientGUID);
                    if (patient != null)
                    {
                        medinetUserPatient.PatientGuid = patient.MedinetContactGuid;
                    }
                }
                else if (replaceByPracnet)
                {
                    var patient = DatabaseConnectionManagement.PracnetContext.Contacts.OfType<Patient>().FirstOrDefault(x => x.GUID == pracnetUserPatient.PatientGUID);
                    if (patient != null)
                    {
                        // As with the user, a Pracnet patient without a MedinetContactGuid clears
                        // the Medinet reference.
                        medinetUserPatient.PatientGuid = patient.MedinetContactGuid;
                    }
                }
                else
                {
                    // Medinet wins: the Pracnet row changes only when the Medinet patient is found
                    // and already carries a PracnetContactGuid.
                    var patient = DatabaseConnectionManagement.MedinetContext.TContacts.OfType<TPatient>().FirstOrDefault(x => x.ContactGUID == medinetUserPatient.PatientGuid);
                    if (patient != null)
                    {
                        if (patient.PracnetContactGuid != null)
                        {
                            pracnetUserPatient.PatientGUID = patient.PracnetContactGuid.Value;
                        }
                    }
                }


                // update link guid
                pracnetUserPatient.MedinetUserPatientGuid = medinetUserPatient.Guid;
                // With each row holding the other's GUID, the pair is marked as linked on both
                // sides.
                medinetUserPatient.PracnetUserPatientGuid = pracnetUserPatient.GUID;

                // Commit
                if(nCount > 100)
                {
                    // The counter runs from 0 to 101 over 101 calls, so the 102nd call is the
                    // first to find it above 100. That call saves both contexts, including every
                    // change left pending by earlier calls, then resets the counter. Pracnet is
                    // saved first, in a separate call from Medinet.
                    DatabaseConnectionManagement.PracnetContext.SaveChanges();
                    DatabaseConnectionManagement.MedinetContext.SaveChanges();
                    nCount = 0;
                } else
                {
                    nCount = nCount + 1;
                }
                // True means the pair was reconciled in the contexts, not that it has been written
                // to either database.
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns false only for a null argument; otherwise it returns true unless something
        /// throws, whether or not the procedure produced a GUID.
        /// </summary>
        public bool UpdateUserPatientInfo(ILinkingUserPatient userPatient)
        {
            if (userPatient == null)
            {
                return false;
            }
            try
            {
                // The procedure fills this output parameter with the GUID that is then recorded as
                // the link. The same instance goes into the parameter array, so its value is read
                // back here after execution.
                var newLinkedObjectGuidOut = new SqlParameter("@NewExternalUserPatientGUID", System.Data.SqlDbType.UniqueIdentifier) { Direction = System.Data.ParameterDirection.Output };

                // Get all parameters
                var paramObjs = CreateLinkingParameters(userPatient, newLinkedObjectGuidOut);
                if (paramObjs == null || paramObjs.Length <= 0)
                {
                    return true;
                }

                // IsWorkingWithPracnet true means Pracnet is the source, so the procedure that
                // updates Medinet runs; otherwise the Pracnet one does.
                var sqlStoreProcedureName = "sp_UpdateMedinetUserPatient";
                if (!DatabaseConnectionManagement.IsWorkingWithPracnet)
                {
                    sqlStoreProcedureName = "sp_UpdatePracnetUserPatient";
                }

                // The same flag tells UpdateLinkingRecordDatabase which helper executes the
                // procedure.
                UpdateLinkingRecordDatabase(DatabaseConnectionManagement.IsWorkingWithPracnet, sqlStoreProcedureName, DatabaseConnectionManagement.PracnetDatabaseHelper, DatabaseConnectionManagement.MedinetDatabaseHelper, paramObjs, newLinkedObjectGuidOut);

                // Update the new id of the linked object.
                if (newLinkedObjectGuidOut.Value != null)
                {
                    Guid outputValue = Guid.Empty;
                    // An output left as DBNull converts to an empty string, so TryParse fails and
                    // neither the source row nor the object is touched.
                    if (Guid.TryParse(newLinkedObjectGuidOut.Value.ToString().Trim(), out outputValue))
                    {
                        string sqlString = string.Empty;

                        if (DatabaseConnectionManagement.IsWorkingWithPracnet)
                        {
                            // The returned GUID goes into the source database, on the row
                            // identified by userPatient.GUID, so the link is recorded on the side
                            // the data came from.
                            sqlString = string.Format(UpdatePracnetExternalIdQuery, outputValue, userPatient.GUID);
                            DatabaseConnectionManagement.PracnetDatabaseHelper.ExecNonQuery(sqlString);
                        }
                        else
                        {
                            sqlString = string.Format(UpdateMedinetExternalIdQuery, outputValue, userPatient.GUID);
                            DatabaseConnectionManagement.MedinetDatabaseHelper.ExecNonQuery(sqlString);
                        }
                        // Setting it on the passed object lets the caller see the new link without
                        // reloading.
                        userPatient.LinkedUserPatientGUID = outputValue;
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
        /// <param name="linkingObj">Linking USER PATIENT object</param>
        /// <param name="newLinkedObjectGuidOut">Output parameter for new LinkID</param>
        /// <returns>Array of parameters</returns>
        private SqlParameter[] CreateLinkingParameters(ILinkingUserPatient linkingObj, SqlParameter newLinkedObjectGuidOut)
        {
            // Returns null only for a null object. The caller's output parameter is added as the
            // last element, so it goes with the others to the procedure.
            return linkingObj == null ? null
            : new[]
            {
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkCode", linkingObj.LinkCode, 1),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUserPatientGUID", linkingObj.LinkedUserPatientGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@GUID", linkingObj.GUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUserGUID", linkingObj.LinkedUserGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedPatientGUID", linkingObj.LinkedPatientGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@CreatedDate", linkingObj.RecordCreatedDate),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedCreatedGUID", linkingObj.LinkedCreatedGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@DeletedDate", linkingObj.DeletedDate),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedDeletedGUID", linkingObj.LinkedDeletedGUID),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@UpdatedDate", linkingObj.UpdatedDate),
                SqlStoreProcedureCommonMethods.CreateSqlParameter("@LinkedUpdatedGUID", linkingObj.LinkedUpdatedGUID),
                newLinkedObjectGuidOut
            };
        }

        /// <summary>
        /// Execute the stored procedure that updates the linked record
        /// </summary>
        /// <param name="fromPracnet">Determine which one will be changed</param>
        /// <param name="updateStoreName">stored procedure</param>
        /// <param name="pracnetDatabaseHelper">Pracnet database helper</param>
        /// <param name="medinetDatabaseHelper">Medinet database helper</param>
        /// <param name="paramObjs">SQL parameters</param>
        /// <param name="newLinkedObjectGuidOut">Output parameter</param>
        /// <returns>True when the stored procedure was executed</returns>
        private bool UpdateLinkingRecordDatabase(bool fromPracnet, string updateStoreName, DatabaseHelper pracnetDatabaseHelper, DatabaseHelper medinetDatabaseHelper, SqlParameter[] paramObjs, SqlParameter newLinkedObjectGuidOut)
        {
            // Both helpers are required even though only one executes, and an empty parameter
            // array is rejected. Each check throws a plain Exception before any database call.
            if (pracnetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Pracnet database.");
            }

            if (medinetDatabaseHelper == null)
            {
                throw new Exception("Unable to connect Medinet database.");
            }

            if (paramObjs == null || paramObjs.Length == 0)
            {
                throw new Exception("Parameters can not be null or empty.");
            }


            // fromPracnet true sends the call to Medinet, the database being updated, not the one
            // the data came from.
            if (fromPracnet)
            {
                // 1. Update Patient in Medinet databases
                medinetDatabaseHelper.ExecNonQueryProc(updateStoreName, paramObjs);
            }
            else
            {
                // 1. Update Patient in Pracnet databases
                pracnetDatabaseHelper.ExecNonQueryProc(updateStoreName, paramObjs);
            }
            // Every path that does not throw returns true.
            return true;
        }
    }
}

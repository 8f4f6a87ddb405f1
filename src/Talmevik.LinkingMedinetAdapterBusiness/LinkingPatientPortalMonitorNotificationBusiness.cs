/*
 * Writes patient-portal results into three database contexts reached through
 * DatabaseConnectionManagement: monitor-notification rows keyed by notification ID, clinical
 * document, allergy and patient-clinical rows, and a patient's veteran expiry date. Each public
 * method runs inside try/finally, so CloseConnection is called on every path, whether the method
 * succeeds or fails. Each method saves its own changes. The only state kept between calls is the
 * fixed parameter key for the document folder, so the methods can be called in any order.
 */
using Talmevik.LinkingMedinetAdapterContracts.BusinessContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using System.IO;
using Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic;
using GlobalHealth.Model;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Talmevik.Common.Utils;
using GlobalHealth.Model.Patients;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;

namespace Talmevik.LinkingMedinetAdapterBusiness
{
    public class LinkingPatientPortalMonitorNotificationBusiness : ILinkingPatientPortalMonitorNotificationBusiness
    {
        #region --Common--

        /// <summary>
        /// Parameter name that GetMedinetSharedPath compares case-insensitively against
        /// MedinetClinics rows to find the folder that receives copied documents.
        /// </summary>
        string MedinetSharedPathKey = "General_DocumentPath";

        #endregion


        /// <summary>
        /// Removes the notification row with the given ID. An unknown ID does nothing and saves
        /// nothing.
        /// </summary>
        public void DeleteMonitorNotification(long notificationID)
        {
            try
            {
                var ppNoti = DatabaseConnectionManagement.MedinetContext.PPMonitorNotifications
                    .FirstOrDefault(x => x.NotificationID == notificationID);
                if (ppNoti != null)
                {
                    DatabaseConnectionManagement.MedinetContext.PPMonitorNotifications.Remove(ppNoti);
                    DatabaseConnectionManagement.MedinetContext.SaveChanges();
                }
            }
            catch (Exception e)
            {
                // Rethrows to the caller, but the finally block still closes the connection first.
                throw e;
            }
            finally
            {
                DatabaseConnectionManagement.CloseConnection();
            }
        }

        /// <summary>
        /// Returns false without writing if a row already exists for this ID. Otherwise it inserts
        /// a row with a fresh GUID and returns true, so a caller can use the result to act on each
        /// ID only once.
        /// </summary>
        public bool UpdateMonitorNotification(long notificationID)
        {
            try
            {
                if (DatabaseConnectionManagement.MedinetContext.PPMonitorNotifications.Any(x => x.NotificationID == notificationID))
                    return false;

                PPMonitorNotification ppNoti = new PPMonitorNotification();
                ppNoti.GUID = Guid.NewGuid();
                ppNoti.NotificationID = notificationID;

                DatabaseConnectionManagement.MedinetContext.PPMonitorNotifications.Add(ppNoti);
                DatabaseConnectionManagement.MedinetContext.SaveChanges();
                
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                DatabaseConnectionManagement.CloseConnection();
            }
        }


        /// <summary>
        /// Reads the document folder from configuration rows and checks it in three steps, throwing
        /// on a missing row, a blank value or a folder that does not exist. It does not close the
        /// connection itself; the calling method's finally block does.
        /// </summary>
        private string GetMedinetSharedPath()
        {
            var medSharedPath = DatabaseConnectionManagement.MedinetContext.MedinetClinics
                    .Where(c => c.Parameter.ToLower() == MedinetSharedPathKey.ToLower())
                    .FirstOrDefault();

            if (medSharedPath == null)
                throw new Exception(string.Format("Medinet Shared Path: Cannot find {0}", MedinetSharedPathKey));

            if (string.IsNullOrWhiteSpace(medSharedPath.Value))
                throw new Exception(string.Format("Medinet Shared Path: {0} is empty", MedinetSharedPathKey));

            if (!new DirectoryInfo(medSharedPath.Value).Exists)
                throw new Exception(string.Format("Medinet Shared Path: {0}: '{1}' is invalid", MedinetSharedPathKey, medSharedPath.Value));

            return medSharedPath.Value;
        }

        /// <summary>
        /// Validates the shared folder, copies the file there under a generated name and inserts
        /// the CN_FILE row. The source file is deleted only after SaveChanges succeeds, so a
        /// failure in the path check, copy or save leaves the original in place.
        /// </summary>
        public void UpdateAssessmentDocument(string fileName, DateTime issueDate, Guid patientGUID, string surname, string firstName)
        {
            try
            {
                string medSharedPath = GetMedinetSharedPath();

                CN_FILE cnFile = new CN_FILE();
                cnFile.PatientGUID = patientGUID;
                cnFile.PatientName = string.Format("{0}, {1}", firstName, surname);
                cnFile.DocTitle = "Pre-Procedure Assessment";
                cnFile.DocType = "Document";
                cnFile.DocDate = issueDate;
                cnFile.DateEntered = DateTime.Now;
                cnFile.DocSource = 2;
                // The name uses the issue date as two-digit year, month, day, hour, minute, second
                // and millisecond, which gives 15 digits between "Doc" and ".zip". Documents with
                // the same issue timestamp therefore get the same name.
                cnFile.FileName = string.Format("Doc{0}.zip", issueDate.ToString("yyMMddHHmmssfff"));
                cnFile.CreatedDate = DateTime.Now;
                cnFile.CreatedGUID = Guid.Parse("47CBF3BB-8E94-407F-ABF4-7B1C04E24C69");

                cnFile.FILESGUID = Guid.NewGuid();
                GeneralUtils.CopyDocument(fileName, cnFile.FileName, medSharedPath);              

                DatabaseConnectionManagement.MedinetClinicContext.CN_FILE.Add(cnFile);
                DatabaseConnectionManagement.MedinetClinicContext.SaveChanges();
                File.Delete(fileName);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                DatabaseConnectionManagement.CloseConnection();
            }
        }

        /// <summary>
        /// Ensures each supplied allergy exists for the patient in CN_TREACTION, and treats a null
        /// list as empty. Existing rows that are not in the list are left untouched.
        /// </summary>
        public void UpdateAllergies(List<AllergyModel> allergies, Guid patientGUID)
        {
            try
            {
                foreach (var allergy in allergies ?? new List<AllergyModel>())
                {
                    // Both sides are trimmed, so surrounding spaces do not prevent a match. A null
                    // AllergyName or AdverseReaction throws here, before anything is saved.
                    CN_TREACTION cn_allergy = DatabaseConnectionManagement.MedinetClinicContext.CN_TREACTION
                                                .FirstOrDefault(x => x.ITEM.Trim() == allergy.AllergyName.Trim()
                                                                && x.TYPE.Trim() == allergy.AdverseReaction.Trim()
                                                                && x.PatientGUID == patientGUID);
                    // A matching row, deleted or not, is revived by clearing both deletion fields
                    // rather than being inserted again.
                    if (cn_allergy != null)
                    {
                        cn_allergy.DeletedDate = null;
                        cn_allergy.DeletedGUID = null;
                    }
                    else
                    {
                        cn_allergy = new CN_TREACTION();
                        cn_allergy.REACTIONGUID = Guid.NewGuid();
                        cn_allergy.PatientGUID = patientGUID;
                        cn_allergy.ITEM = allergy.AllergyName;
                        cn_allergy.TYPE = allergy.AdverseReaction;
                        cn_allergy.CreatedDate = DateTime.Now;
                        cn_allergy.CreatedGUID = Guid.Parse("47CBF3BB-8E94-407F-ABF4-7B1C04E24C69");
                        DatabaseConnectionManagement.MedinetClinicContext.CN_TREACTION.Add(cn_allergy);
                    }
                }

                // Only when at least one allergy was given, the patient's clinical row is created
                // with default flags or has its ALLERGIES text cleared. An empty list changes
                // neither.
                if (allergies != null && allergies.Any())
                {
                    var cnPatientClinic = DatabaseConnectionManagement.MedinetClinicContext.CN_TPATIENT_CLINICAL.FirstOrDefault(x => x.PATIENTGUID == patientGUID);
                    if (cnPatientClinic == null)
                    {
                        cnPatientClinic = new CN_TPATIENT_CLINICAL();
                        cnPatientClinic.PATIENTGUID = patientGUID;
                        cnPatientClinic.BREAST_FEEDS = false;
                        cnPatientClinic.ELITE_SPORTSMAN = false;
                        cnPatientClinic.ALLERGIES = null;
                        cnPatientClinic.CreatedDate = DateTime.Now;
                        cnPatientClinic.CreatedGUID = Guid.Parse("47CBF3BB-8E94-407F-ABF4-7B1C04E24C69");
                        DatabaseConnectionManagement.MedinetClinicContext.CN_TPATIENT_CLINICAL.Add(cnPatientClinic);
                    }
                    else
                    {
                        cnPatientClinic.ALLERGIES = null;
                    }
                }

                // A single save commits all the inserted and revived allergy rows together with
                // the clinical row, so a failure leaves none of them written.
                DatabaseConnectionManagement.MedinetClinicContext.SaveChanges();

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                DatabaseConnectionManagement.CloseConnection();
            }
        }

        /// <summary>
        /// Sets the veteran expiry date on the Pracnet patient with this GUID. OfType restricts
        /// Contacts to Patient records, and an unknown GUID saves nothing.
        /// </summary>
        public void UpdateDVAExpiredDate(DateTime expiredDate, Guid patientGUID)
        {
            try
            {
                var patient = DatabaseConnectionManagement.PracnetContext.Contacts.OfType<Patient>()
                               .FirstOrDefault(x => x.GUID == patientGUID);

                if (patient != null)
                {
                    patient.VeteranExpiryDate = expiredDate;
                    DatabaseConnectionManagement.PracnetContext.SaveChanges();
                } 
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                DatabaseConnectionManagement.CloseConnection();
            }
        }
    }
}

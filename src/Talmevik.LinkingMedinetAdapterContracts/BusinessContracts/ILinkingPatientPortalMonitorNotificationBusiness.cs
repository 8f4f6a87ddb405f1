/*
 * Declares calls keyed by a notification ID or a patient GUID. They delete or update a
 * notification, store an assessment document's file, date and names, replace allergies from a list
 * of allergy models, and set a DVA expiry date. Only the notification update returns a bool.
 */
using System;
using System.Collections.Generic;
using GlobalHealth.Model.Patients;

namespace Talmevik.LinkingMedinetAdapterContracts.BusinessContracts
{
    public interface ILinkingPatientPortalMonitorNotificationBusiness
    {
        void DeleteMonitorNotification(long notificationID);

        bool UpdateMonitorNotification(long notificationID);

        void UpdateAssessmentDocument(string fileName, DateTime issueDate, Guid patientGUID, string surname, string firstName);

        void UpdateAllergies(List<AllergyModel> allergies, Guid patientGUID);

        void UpdateDVAExpiredDate(DateTime expiredDate, Guid patientGUID);
    }
}

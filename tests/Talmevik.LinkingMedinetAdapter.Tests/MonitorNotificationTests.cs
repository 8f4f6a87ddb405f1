/*
 * Runs LinkingPatientPortalMonitorNotificationBusiness against the SQLite databases of
 * LinkingTest, with no connection strings set. Rows are seeded through Seed and read back through
 * fresh contexts. Each test checks one operation: adding a notification ID once, deleting by ID,
 * filing a moved assessment document, merging allergies, and setting the DVA expiry date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GlobalHealth.Model.Patients;
using Talmevik.LinkingMedinetAdapterBusiness;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Xunit;

namespace Talmevik.LinkingMedinetAdapter.Tests
{
    // Patient-portal notifications, assessment documents, allergies and DVA expiry.
    public class MonitorNotificationTests : LinkingTest
    {
        private readonly LinkingPatientPortalMonitorNotificationBusiness business = new LinkingPatientPortalMonitorNotificationBusiness();

        [Fact]
        public void UpdateMonitorNotification_AddsTheIdOnce()
        {
            // The first call adds the ID and returns true. The second call with the same ID
            // returns false, and the Single below proves that no second row was added.
            Assert.True(business.UpdateMonitorNotification(4711));
            Assert.False(business.UpdateMonitorNotification(4711));

            Assert.Equal(4711L, Medinet().PPMonitorNotifications.Single().NotificationID);
        }

        [Fact]
        public void DeleteMonitorNotification_RemovesTheRow()
        {
            Seed(Medinet(), new PPMonitorNotification { GUID = Guid.NewGuid(), NotificationID = 4711 }, new PPMonitorNotification { GUID = Guid.NewGuid(), NotificationID = 4712 });

            // Only the row with the matching NotificationID is removed; the other row stays.
            business.DeleteMonitorNotification(4711);

            Assert.Equal(4712L, Medinet().PPMonitorNotifications.Single().NotificationID);
        }

        [Fact]
        public void UpdateAssessmentDocument_MovesTheFileIntoMedinetDocumentsAndFilesIt()
        {
            string documents = Directory.CreateDirectory(Path.Combine(Folder, "documents")).FullName;
            string source = Path.Combine(Directory.CreateDirectory(Path.Combine(Folder, "incoming")).FullName, "assessment.zip");
            File.WriteAllText(source, "assessment");
            // The target folder comes from the General_DocumentPath parameter in Medinet's clinic
            // table.
            Seed(Medinet(), new MedinetClinic { Parameter = "General_DocumentPath", Value = documents });
            Guid patient = Guid.NewGuid();

            business.UpdateAssessmentDocument(source, new DateTime(2024, 3, 5, 14, 7, 9, 123), patient, "Citizen", "Jane");

            CN_FILE file = Clinic().CN_FILE.Single();
            // The stored name is Doc, then the timestamp as two-digit year, month, day, hour,
            // minute and second plus three-digit milliseconds, then the source file's extension.
            Assert.Equal("Doc240305140709123.zip", file.FileName);
            // PatientName joins the last name argument, a comma and a space, and the argument
            // before it.
            Assert.Equal(new object[] { patient, "Jane, Citizen", "Pre-Procedure Assessment" }, new object[] { file.PatientGUID, file.PatientName, file.DocTitle });
            Assert.Equal("assessment", File.ReadAllText(Path.Combine(documents, file.FileName)));
            // The source file no longer exists, so the document was moved rather than copied.
            Assert.False(File.Exists(source));
        }

        [Fact]
        public void UpdateAllergies_AddsNewRevivesDeletedAndCreatesThePatientClinicalRow()
        {
            Guid patient = Guid.NewGuid(), deleted = Guid.NewGuid();
            Seed(Clinic(), new CN_TREACTION { REACTIONGUID = deleted, PatientGUID = patient, ITEM = "Penicillin", TYPE = "Rash", DeletedDate = new DateTime(2023, 1, 1), DeletedGUID = Guid.NewGuid() });

            // The trailing space in the first allergy name still matches the soft-deleted row, so
            // that row is revived instead of a second one being added. The second allergy has no
            // match and is added.
            business.UpdateAllergies(new List<AllergyModel>
            {
                new AllergyModel { AllergyName = "Penicillin ", AdverseReaction = "Rash" },
                new AllergyModel { AllergyName = "Peanuts", AdverseReaction = "Anaphylaxis" }
            }, patient);

            using (MedinetClinicContext clinic = Clinic())
            {
                CN_TREACTION revived = clinic.CN_TREACTION.Single(x => x.REACTIONGUID == deleted);
                Assert.Null(revived.DeletedDate);
                Assert.Null(revived.DeletedGUID);
                CN_TREACTION added = clinic.CN_TREACTION.Single(x => x.REACTIONGUID != deleted);
                Assert.Equal(new object[] { patient, "Peanuts", "Anaphylaxis" }, new object[] { added.PatientGUID, added.ITEM, added.TYPE });
                // Single also shows that exactly one CN_TPATIENT_CLINICAL row was created for the
                // patient.
                Assert.Equal(patient, clinic.CN_TPATIENT_CLINICAL.Single().PATIENTGUID);
            }
        }

        [Fact]
        public void UpdateDVAExpiredDate_SetsThePracnetPatientsVeteranExpiryDate()
        {
            Guid patient = Guid.NewGuid();
            Seed(Pracnet(), new Patient { GUID = patient, Surname = "Citizen" });

            business.UpdateDVAExpiredDate(new DateTime(2026, 6, 30), patient);

            // Patients are held in the Contacts set, so OfType<Patient> finds the seeded row.
            Assert.Equal(new DateTime(2026, 6, 30), Pracnet().Contacts.OfType<Patient>().Single().VeteranExpiryDate);
        }
    }
}

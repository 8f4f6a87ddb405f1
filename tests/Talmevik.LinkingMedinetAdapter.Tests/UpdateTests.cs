/*
 * Exercises each Update*Info business class end to end on top of SqlServerTest. Each test seeds
 * the caller's row, builds a contract with Contract.Of and requires the method to return true. It
 * then reads the created or updated row on the other side through fresh contexts or raw SQL. Most
 * tests then use AssertLinked to check that the new row points back at the caller's GUID and that
 * both the caller's row and the contract now carry the new row's GUID. Tests with a DeletedDate
 * check that the other row is updated while the caller's link is cleared. One test runs from the
 * Medinet side by setting IsWorkingWithPracnet to false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Talmevik.LinkingMedinetAdapterBusiness;
using Talmevik.LinkingMedinetAdapterContracts.Common;
using Talmevik.LinkingMedinetAdapterContracts.DataContracts;
using Talmevik.LinkingMedinetAdapterCore.Domains.Medinet;
using Talmevik.LinkingMedinetAdapterCore.Domains.MedinetClinic;
using Talmevik.LinkingMedinetAdapterCore.Domains.Pracnet;
using Xunit;

namespace Talmevik.LinkingMedinetAdapter.Tests
{
    // Update*Info: the other system's stored procedure upserts the linked row, the class writes the returned GUID back
    // into the caller's row with its ExternalIdQuery and into the contract.
    public class UpdateTests : SqlServerTest
    {
        /// <summary>
        /// A fixed deletion time; raw SQL reads it back as text in yyyy-MM-dd HH:mm:ss form.
        /// </summary>
        private static readonly DateTime Deleted = new DateTime(2024, 3, 1, 9, 30, 0);

        // The link seen from both sides: the other row points back at the caller's record, the caller's row and the contract at the other row.
        private static void AssertLinked(Guid caller, Guid? backLink, Guid other, Guid? callerLink, Guid? contractLink)
        {
            // The links are Guid?, so a link left null fails the comparison with the expected
            // GUID.
            Assert.Equal(caller, backLink);
            Assert.Equal(other, callerLink);
            Assert.Equal(other, contractLink);
        }

        [Fact]
        public void UpdateBankAccountInfo_CreatesTheMedinetAccountAndLinksBothSides()
        {
            Guid p = Guid.NewGuid();
            // The Pracnet row has to exist so that the returned Medinet GUID can be written back
            // into it.
            Seed(Pracnet(), new BankAccount { GUID = p, BSB = "062-000" });
            ILinkingBankAccount contract = Contract.Of<ILinkingBankAccount>(new { GUID = p, BSB = "062-000", AccountNum = "10001234" });

            Assert.True(new LinkingBankAccountBusiness().UpdateBankAccountInfo(contract));

            // Single shows that exactly one Medinet account was created.
            TBankAccount medinet = Medinet().TBankAccounts.Single();
            Assert.Equal("062-000", medinet.BSB);
            // Argument order: the caller's GUID, the Medinet back link, the Medinet key, Pracnet's
            // link, then the contract's link.
            AssertLinked(p, medinet.PracnetBankAccountGuid, medinet.BankAccountGUID, Pracnet().BankAccounts.Single().MedinetBankAccountGuid, contract.LinkedBankAccountGuid);
        }

        [Fact]
        public void UpdateBusinessInfo_CreatesTheMedinetBusinessAndLinksBothSides()
        {
            Guid p = Guid.NewGuid();
            Seed(Pracnet(), new Business { GUID = p, Name = "City Clinic" });
            // Name, ABN and Note reach the Medinet row from the contract.
            ILinkingBusiness contract = Contract.Of<ILinkingBusiness>(new { GUID = p, Name = "City Clinic", ABN = "51 824 753 556", Note = "main" });

            Assert.True(new LinkingBusinessBusiness().UpdateBusinessInfo(contract));

            TBusiness medinet = Medinet().TBusinesses.Single();
            Assert.Equal(new[] { "City Clinic", "51 824 753 556", "main" }, new[] { medinet.Name, medinet.ABN, medinet.Note });
            AssertLinked(p, medinet.PracnetBusinessGuid, medinet.BusinessGUID, Pracnet().Businesses.Single().MedinetBusinessGuid, contract.LinkedBusinessGuid);
        }

        [Fact]
        public void UpdateBusinessInfo_FromMedinet_CreatesThePracnetBusinessAndLinksBothSides()
        {
            // Reverses the direction: Medinet is the caller, and the linked row is created on the
            // Pracnet side.
            DatabaseConnectionManagement.IsWorkingWithPracnet = false;
            Guid m = Guid.NewGuid();
            Seed(Medinet(), new TBusiness { BusinessGUID = m, Name = "Harbour Clinic" });
            ILinkingBusiness contract = Contract.Of<ILinkingBusiness>(new { GUID = m, Name = "Harbour Clinic", ACN = "824 753 556" });

            Assert.True(new LinkingBusinessBusiness().UpdateBusinessInfo(contract));

            Business pracnet = Pracnet().Businesses.Single();
            Assert.Equal(new[] { "Harbour Clinic", "824 753 556" }, new[] { pracnet.Name, pracnet.ACN });
            // Here the caller is the Medinet business m and the other row is Pracnet's Business,
            // so the roles in AssertLinked are swapped.
            AssertLinked(m, pracnet.MedinetBusinessGuid, pracnet.GUID, Medinet().TBusinesses.Single().PracnetBusinessGuid, contract.LinkedBusinessGuid);
        }

        [Fact]
        public void UpdateBusinessAddressInfo_OneAndAList_CreateTheMedinetAddressesAndLinkBothSides()
        {
            Guid p1 = Guid.NewGuid(), p2 = Guid.NewGuid();
            Seed(Pracnet(), new BusinessAddress { GUID = p1, StreetAddress = "1 George St" }, new BusinessAddress { GUID = p2, StreetAddress = "2 King St" });
            // BranchName maps to Branch and FaxNumber to FAX on the Medinet row; ApptBookColor is
            // cast to int? to match the property type.
            ILinkingBusinessAddress one = Contract.Of<ILinkingBusinessAddress>(new { GUID = p1, BranchName = "Tidal", StreetAddress = "1 George St", Suburb = "Sydney", FaxNumber = "02 9000 0001", ApptBookColor = (int?)255 });
            ILinkingBusinessAddress two = Contract.Of<ILinkingBusinessAddress>(new { GUID = p2, StreetAddress = "2 King St", Suburb = "Newtown" });
            LinkingBusinessAddressBusiness business = new LinkingBusinessAddressBusiness();

            Assert.True(business.UpdateBusinessAddressInfo(one));
            // The list overload is given a sparse contract and must link it just as the single
            // form does.
            Assert.True(business.UpdateBusinessAddressInfo(new List<ILinkingBusinessAddress> { two }));

            List<TBusinessAddress> medinet = Medinet().TBusinessAddresses.ToList();
            List<BusinessAddress> pracnet = Pracnet().BusinessAddresses.ToList();
            // The two Medinet rows are told apart by their back links to p1 and p2.
            TBusinessAddress m1 = medinet.Single(a => a.PracnetBusinessAddressGuid == p1), m2 = medinet.Single(a => a.PracnetBusinessAddressGuid == p2);
            Assert.Equal(new object[] { "Tidal", "1 George St", "Sydney", "02 9000 0001", 255 }, new object[] { m1.Branch, m1.StreetAddress, m1.Suburb, m1.FAX, m1.ApptBookColor });
            Assert.Equal(new[] { "2 King St", "Newtown" }, new[] { m2.StreetAddress, m2.Suburb });
            AssertLinked(p1, m1.PracnetBusinessAddressGuid, m1.GUID, pracnet.Single(a => a.GUID == p1).MedinetBusinessAddressGuid, one.LinkedBusinessAddressGuid);
            AssertLinked(p2, m2.PracnetBusinessAddressGuid, m2.GUID, pracnet.Single(a => a.GUID == p2).MedinetBusinessAddressGuid, two.LinkedBusinessAddressGuid);
        }

        // ContactAddresses / TContactAddress are not in the EF model: they come from the stand-in's SQL files.
        private void Sql(string database, string sql)
        {
            // This connection keeps default pooling; LinkingTest.Dispose clears the pools before
            // it deletes the folder.
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(Folder, database + ".db")))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private List<object[]> Rows(string database, string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(Folder, database + ".db")))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        // NULL columns become null, so Assert.Null and AsGuid can test them
                        // directly.
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                }
            }
            return rows;
        }

        private static Guid? AsGuid(object value)
        {
            // GUIDs are stored as text, so a non-null value is parsed from its string.
            return value == null ? (Guid?)null : Guid.Parse((string)value);
        }

        [Fact]
        public void UpdateContactAddressInfo_CreatesTheMedinetAddressAndLinksBothSides()
        {
            Guid p = Guid.NewGuid();
            // The GUID is inserted as upper-case text, the form in which the DatabaseHelper writes
            // GUIDs.
            Sql("Pracnet", "INSERT INTO ContactAddresses (GUID, StreetAddress) VALUES ('" + p.ToString().ToUpperInvariant() + "', '3 Park Rd')");
            ILinkingContactAddress contract = Contract.Of<ILinkingContactAddress>(new { GUID = p, StreetAddress = "3 Park Rd", Suburb = "Glebe", DefaultUse = true });

            // The business class writes through the DatabaseHelpers, so its effects are read back
            // with raw SQL rather than EF.
            Assert.True(new LinkingContactAddressBusiness().UpdateContactAddressInfo(contract));

            object[] medinet = Rows("Medinet", "SELECT AddressGUID, PracnetContactAddressGuid, StreetAddress, Suburb, DefaultUse FROM TContactAddress").Single();
            // DefaultUse true comes back as the SQLite integer 1, read as a long.
            Assert.Equal(new object[] { "3 Park Rd", "Glebe", 1L }, medinet.Skip(2).ToArray());
            object pracnetLink = Rows("Pracnet", "SELECT MedinetContactAddressGuid FROM ContactAddresses").Single()[0];
            // Both link columns hold text GUIDs and are parsed before the comparison; AddressGUID
            // is the new Medinet key.
            AssertLinked(p, AsGuid(medinet[1]), AsGuid(medinet[0]).Value, AsGuid(pracnetLink), contract.LinkedContactAddressGuid);
        }

        [Fact]
        public void UpdateContactAddressInfo_Deleted_UpdatesTheMedinetAddressButClearsTheLink()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid();
            string pText = p.ToString().ToUpperInvariant(), mText = m.ToString().ToUpperInvariant();
            // The two addresses start out linked to each other.
            Sql("Pracnet", "INSERT INTO ContactAddresses (GUID, MedinetContactAddressGuid, StreetAddress) VALUES ('" + pText + "', '" + mText + "', '3 Park Rd')");
            Sql("Medinet", "INSERT INTO TContactAddress (AddressGUID, PracnetContactAddressGuid, StreetAddress) VALUES ('" + mText + "', '" + pText + "', '3 Park Rd')");
            ILinkingContactAddress contract = Contract.Of<ILinkingContactAddress>(new { GUID = p, LinkedContactAddressGuid = (Guid?)m, StreetAddress = "3 Park Rd", DeletedDate = (DateTime?)Deleted });

            Assert.True(new LinkingContactAddressBusiness().UpdateContactAddressInfo(contract));

            object[] medinet = Rows("Medinet", "SELECT AddressGUID, PracnetContactAddressGuid, DeletedDate FROM TContactAddress").Single();
            // The Medinet address keeps its own GUID and its back link to Pracnet, and it receives
            // the deletion time as text.
            Assert.Equal(new object[] { mText, pText, "2024-03-01 09:30:00" }, medinet);
            // Only the Pracnet side's link and the contract's link are cleared.
            Assert.Null(Rows("Pracnet", "SELECT MedinetContactAddressGuid FROM ContactAddresses").Single()[0]);
            Assert.Null(contract.LinkedContactAddressGuid);
        }

        [Fact]
        public void UpdateDoctorLocationInfo_OneAndAList_CreateTheMedinetLocationsAndLinkBothSides()
        {
            Guid p1 = Guid.NewGuid(), p2 = Guid.NewGuid(), doctor = Guid.NewGuid();
            Seed(Pracnet(), new ProviderBusinessAddress { GUID = p1, ProviderNum = "2426891A" }, new ProviderBusinessAddress { GUID = p2, ProviderNum = "2426892B" });
            // LinkedEmployeeGUID carries the doctor to the Medinet location's DocStaffGUID; only
            // the first contract has one.
            ILinkingDoctorLocation one = Contract.Of<ILinkingDoctorLocation>(new { GUID = p1, ProviderNum = "2426891A", LinkedEmployeeGUID = (Guid?)doctor });
            ILinkingDoctorLocation two = Contract.Of<ILinkingDoctorLocation>(new { GUID = p2, ProviderNum = "2426892B" });
            LinkingDoctorLocationBusiness business = new LinkingDoctorLocationBusiness();

            Assert.True(business.UpdateDoctorLocationInfo(one));
            Assert.True(business.UpdateDoctorLocationInfo(new List<ILinkingDoctorLocation> { two }));

            List<TLocation> medinet = Medinet().TLocations.ToList();
            List<ProviderBusinessAddress> pracnet = Pracnet().ProviderBusinessAddresses.ToList();
            TLocation m1 = medinet.Single(l => l.PracnetDoctorLocationGuid == p1), m2 = medinet.Single(l => l.PracnetDoctorLocationGuid == p2);
            Assert.Equal(new[] { "2426891A", "2426892B" }, new[] { m1.ProviderNum, m2.ProviderNum });
            Assert.Equal(doctor, m1.DocStaffGUID);
            // Each location is linked to its own Pracnet row, p1 or p2.
            AssertLinked(p1, m1.PracnetDoctorLocationGuid, m1.LocationGUID, pracnet.Single(a => a.GUID == p1).MedinetDoctorLocationGuid, one.LinkedDoctorLocationGuid);
            AssertLinked(p2, m2.PracnetDoctorLocationGuid, m2.LocationGUID, pracnet.Single(a => a.GUID == p2).MedinetDoctorLocationGuid, two.LinkedDoctorLocationGuid);
        }

        [Fact]
        public void UpdateDoctorStaffInfo_CreatesTheMedinetDocStaffWithTheResidentialAsPostalAddress()
        {
            Guid p = Guid.NewGuid();
            Seed(Pracnet(), new Employee { GUID = p, FirstName = "Anna" });
            // MASameAddress is true, so the Medinet postal address is expected to equal Address1
            // rather than the MAddress1 the contract gives.
            ILinkingDoctorStaff contract = Contract.Of<ILinkingDoctorStaff>(new
            {
                ContactGUID = p, FirstName = "Anna", ContactSurname = "Lee", Address1 = "1 King St", MAddress1 = "PO Box 9", MASameAddress = true, PrescriberNum = "123456", AuthNum = (int?)4321
            });

            Assert.True(new LinkingDoctorStaffBusiness().UpdateDoctorStaffInfo(contract));

            // The Medinet doc staff row is one of the TContacts types, hence OfType.
            TDocStaff medinet = Medinet().TContacts.OfType<TDocStaff>().Single();
            Assert.Equal(new[] { "Anna", "Lee", "1 King St", "1 King St", "123456" }, new[] { medinet.FirstName, medinet.SurName, medinet.Address1, medinet.MAddress1, medinet.PrescriberNum });
            // AuthNum from the contract lands in AuthNo.
            Assert.Equal(4321, medinet.AuthNo);
            AssertLinked(p, medinet.PracnetContactGuid, medinet.ContactGUID, Pracnet().Find<Employee>(p).MedinetContactGuid, contract.LinkedContactGUID);
        }

        [Fact]
        public void UpdateEmailSmsTemplateInfo_CreatesTheMedinetTemplateAndLinksBothSides()
        {
            Guid p = Guid.NewGuid();
            Seed(Pracnet(), new MessageTemplate { GUID = p, IsSMS = true, Subject = "Reminder" });
            ILinkingEmailSmsTemplate contract = Contract.Of<ILinkingEmailSmsTemplate>(new { GUID = p, IsSMS = true, Subject = "Reminder", Template = "See you at 9", Note = "sms" });

            Assert.True(new LinkingEmailSmsTemplateBusiness().UpdateEmailSmsTemplateInfo(contract));

            SMSTemplate medinet = Medinet().SMSTemplates.Single();
            // Note maps to Notes, and IsSMS sets the SMS flag.
            Assert.Equal(new[] { "Reminder", "See you at 9", "sms" }, new[] { medinet.Subject, medinet.Template, medinet.Notes });
            Assert.True(medinet.SMS);
            AssertLinked(p, medinet.PracnetEmailSmsTemplateGuid, medinet.GUID, Pracnet().MessageTemplates.Single().MedinetEmailSmsTemplateGuid, contract.LinkedEmailSmsTemplateGuid);
        }

        [Fact]
        public void UpdateImmunisationInfo_CreatesTheClinicalImmunisationAndLinksBothSides()
        {
            Guid p = Guid.NewGuid(), patient = Guid.NewGuid();
            // A Pracnet patient is seeded for the immunisation's PatientGUID.
            Seed(Pracnet(), new Patient { GUID = patient }, new Immunisation { GUID = p, PatientGUID = patient, VaccineName = "Influenza" });
            // The Linked* fields feed the clinical row: the vaccine name goes to TYPE, the batch
            // to BATCH, the sequence to SEQUENCE and the comment to COMMENT. The sequence is a
            // byte? so the proxy returns the exact property type.
            ILinkingImmunisation contract = Contract.Of<ILinkingImmunisation>(new { GUID = p, LinkedVaccineName = "Influenza", LinkedBatch = "B123", LinkedSequence = (byte?)2, ConsentProvider = "Parent", LinkedComment = "Left arm" });

            Assert.True(new LinkingImmunisationBusiness().UpdateImmunisationInfo(contract));

            // Immunisations go to the MedinetClinic database, not to Medinet.
            CN_IMMUNISATION clinic = Clinic().CN_IMMUNISATION.Single();
            Assert.Equal(new object[] { "Influenza", "B123", (byte)2, "Parent", "Left arm" }, new object[] { clinic.TYPE, clinic.BATCH, clinic.SEQUENCE, clinic.ConsentProvider, clinic.COMMENT });
            AssertLinked(p, clinic.PracnetImmunisationGuid, clinic.IMMUNISATIONGUID, Pracnet().Immunisations.Single().MedinetImmunisationGuid, contract.LinkedImmunisationGuid);
        }

        [Fact]
        public void UpdateVaccineCodeInfo_CreatesTheClinicalVaccineCodeAndLinksBothSides()
        {
            Guid p = Guid.NewGuid();
            Seed(Pracnet(), new VaccineCode { GUID = p, Code = "FLU", Vaccine = "Influenza" });
            ILinkingVaccineCode contract = Contract.Of<ILinkingVaccineCode>(new { GUID = p, Code = "FLU", Name = "Influenza" });

            Assert.True(new LinkingVaccineCodeBusiness().UpdateVaccineCodeInfo(contract));

            CN_IMMUNISATION_CODE clinic = Clinic().CN_IMMUNISATION_CODE.Single();
            // Code maps to HIC_CODE and Name to TYPE.
            Assert.Equal(new[] { "FLU", "Influenza" }, new[] { clinic.HIC_CODE, clinic.TYPE });
            AssertLinked(p, clinic.PracnetVaccineCodeGuid, clinic.IMMUNISATIONCODEGUID, Pracnet().VaccineCodes.Single().MedinetVaccineCodeGuid, contract.LinkedVaccineCodeGuid);
        }

        [Fact]
        public void UpdateLetterHeadInfo_CreatesTheMedinetLetterHeadAndLinksBothSides()
        {
            Guid p = Guid.NewGuid();
            Seed(Pracnet(), new LetterHead { GUID = p, Name = "Main" });
            ILinkingLetterHead contract = Contract.Of<ILinkingLetterHead>(new { GUID = p, Name = "Main", Left1 = "Dr A Lee", Left1Style = new byte[] { 1, 2, 3 } });

            Assert.True(new LinkingLetterHeadBusiness().UpdateLetterHeadInfo(contract));

            TLetterHead medinet = Medinet().TLetterHeads.Single();
            Assert.Equal(new[] { "Main", "Dr A Lee" }, new[] { medinet.Name, medinet.Left1 });
            // The style bytes arrive unchanged.
            Assert.Equal(new byte[] { 1, 2, 3 }, medinet.Left1Style);
            AssertLinked(p, medinet.PracnetLetterHeadGuid, medinet.LetterHeadGUID, Pracnet().LetterHeads.Single().MedinetLetterHeadGuid, contract.LinkedLetterHeadGuid);
        }

        [Fact]
        public void UpdatePatientInfo_CreatesTheMedinetPatientAndLinksBothSides()
        {
            Guid p = Guid.NewGuid();
            Seed(Pracnet(), new Patient { GUID = p, FirstName = "Jane" });
            ILinkingPatient contract = Contract.Of<ILinkingPatient>(new { ContactGUID = p, FirstName = "Jane", ContactSurname = "Citizen", FileNum = "F-100", LifeCardNum = "LC42", MedicareNum = "2123456701",
                IsEPrescribingEnable = (bool?)true });

            Assert.True(new LinkingPatientBusiness().UpdatePatientInfo(contract));

            TPatient medinet = Medinet().TContacts.OfType<TPatient>().Single();
            // MedicareNum maps to Medicare_.
            Assert.Equal(new[] { "Jane", "Citizen", "F-100", "LC42", "2123456701" }, new[] { medinet.FirstName, medinet.SurName, medinet.FileNum, medinet.LifeCardNum, medinet.Medicare_ });
            // IsEPrescribingEnable true is stored inverted, as DisableePrescribing false.
            Assert.False(medinet.DisableePrescribing);
            AssertLinked(p, medinet.PracnetContactGuid, medinet.ContactGUID, Pracnet().Find<Patient>(p).MedinetContactGuid, contract.LinkedContactGUID);
        }

        private static void SeedRelationship(Guid p, Guid? m)
        {
            // Seeds two Pracnet patients and the relationship between them; m is the existing
            // Medinet link, or null when none exists yet.
            Guid patient = Guid.NewGuid(), relative = Guid.NewGuid();
            Seed(Pracnet(), new Patient { GUID = patient }, new Patient { GUID = relative },
                new FamilyRelationship { GUID = p, PatientGUID = patient, RelativeGUID = relative, Relationship = "Mother", MedinetPatientRelationshipGuid = m });
        }

        [Fact]
        public void UpdatePatientRelationshipInfo_CreatesTheMedinetRelativeAndLinksBothSides()
        {
            Guid p = Guid.NewGuid(), patient = Guid.NewGuid();
            SeedRelationship(p, null);
            ILinkingPatientRelationship contract = Contract.Of<ILinkingPatientRelationship>(new { GUID = p, RelativeType = "Mother", LinkedPatientGUID = (Guid?)patient });

            Assert.True(new LinkingPatientRelationshipBusiness().UpdatePatientRelationshipInfo(contract));

            TRelative medinet = Medinet().TRelatives.Single();
            // LinkedPatientGUID becomes the Medinet relative's PatientGUID.
            Assert.Equal(new object[] { "Mother", patient }, new object[] { medinet.RelativeType, medinet.PatientGUID });
            AssertLinked(p, medinet.PracnetPatientRelationshipGuid, medinet.GUID, Pracnet().FamilyRelationships.Single().MedinetPatientRelationshipGuid, contract.LinkedPatientRelationshipGUID);
        }

        [Fact]
        public void UpdatePatientRelationshipInfo_Deleted_UpdatesTheMedinetRelativeButClearsTheLink()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid();
            // Both sides start linked: the Pracnet relationship points at m, and the Medinet
            // relative points back at p.
            SeedRelationship(p, m);
            Seed(Medinet(), new TRelative { GUID = m, RelativeType = "Mother", PracnetPatientRelationshipGuid = p });
            ILinkingPatientRelationship contract = Contract.Of<ILinkingPatientRelationship>(new
            {
                GUID = p, LinkedPatientRelationshipGUID = (Guid?)m, RelativeType = "Stepmother", DeletedDate = (DateTime?)Deleted
            });

            Assert.True(new LinkingPatientRelationshipBusiness().UpdatePatientRelationshipInfo(contract));

            TRelative medinet = Medinet().TRelatives.Single();
            // The Medinet relative keeps its GUID and back link but takes the new RelativeType
            // from the contract.
            Assert.Equal(new object[] { m, "Stepmother", p }, new object[] { medinet.GUID, medinet.RelativeType, medinet.PracnetPatientRelationshipGuid });
            // Pracnet's link and the contract's link are both cleared, unlike in the deleted
            // referral case below.
            Assert.Null(Pracnet().FamilyRelationships.Single().MedinetPatientRelationshipGuid);
            Assert.Null(contract.LinkedPatientRelationshipGUID);
        }

        private static Guid SeedReferralRequests(params Guid[] requests)
        {
            Guid patient = Guid.NewGuid();
            // One patient is seeded along with a referral request for each GUID given, and the
            // patient's GUID is returned.
            Seed(Pracnet(), new object[] { new Patient { GUID = patient } }.Concat(requests.Select(r => new ReferralRequest { GUID = r, PatientGUID = patient })).ToArray());
            return patient;
        }

        [Fact]
        public void UpdateReferalRequestInfo_CreatesTheMedinetReferralWithItsPeriodAndLinksBothSides()
        {
            Guid p = Guid.NewGuid(), patient = Guid.NewGuid();
            // The patient below is a separate GUID from the seeded one; it is only passed through
            // the contract.
            SeedReferralRequests(p);
            DateTime firstVisit = new DateTime(2024, 2, 5);
            ILinkingReferalRequest contract = Contract.Of<ILinkingReferalRequest>(new
            {
                RefRequestGUID = p, ReferralPeriod = "3 months", FirstVisit = (DateTime?)firstVisit, IsGP = true, LinkedPatientGUID = (Guid?)patient
            });

            Assert.True(new LinkingReferalRequestBusiness().UpdateReferalRequestInfo(contract));

            TReferralDetail medinet = Medinet().TReferralDetails.Single();
            // The period text is abbreviated, so 3 months becomes 3 mths; FirstVisit, IsGP and
            // LinkedPatientGUID pass through unchanged.
            Assert.Equal(new object[] { "3 mths", firstVisit, true, patient }, new object[] { medinet.ReferralPeriod, medinet.FirstVisit, medinet.IsGP, medinet.PatientGUID });
            AssertLinked(p, medinet.PracnetRefRequestGuid, medinet.ReferGUID, Pracnet().ReferralRequests.Single().MedinetRefRequestGuid, contract.LinkedRefRequestGUID);
        }

        [Fact]
        public void UpdateReferalRequestInfo_Deleted_UpdatesTheMedinetReferralAndClearsOnlyThePracnetLink()
        {
            Guid p = Guid.NewGuid(), m = Guid.NewGuid();
            SeedReferralRequests(p);
            using (PracnetContext pracnet = Pracnet())
            {
                // Gives the Pracnet request an existing link to the Medinet referral m.
                pracnet.ReferralRequests.Single().MedinetRefRequestGuid = m;
                pracnet.SaveChanges();
            }
            Seed(Medinet(), new TReferralDetail { ReferGUID = m, PracnetRefRequestGuid = p });
            ILinkingReferalRequest contract = Contract.Of<ILinkingReferalRequest>(new { RefRequestGUID = p, LinkedRefRequestGUID = (Guid?)m, DeletedDate = (DateTime?)Deleted });

            Assert.True(new LinkingReferalRequestBusiness().UpdateReferalRequestInfo(contract));

            TReferralDetail medinet = Medinet().TReferralDetails.Single();
            // The Medinet referral keeps its GUID and back link and receives the deletion time.
            Assert.Equal(new object[] { m, Deleted, p }, new object[] { medinet.ReferGUID, medinet.DeletedDate, medinet.PracnetRefRequestGuid });
            Assert.Null(Pracnet().ReferralRequests.Single().MedinetRefRequestGuid);
            Assert.Equal(m, contract.LinkedRefRequestGUID); // the single form leaves the contract's link as the procedure returned it
        }

        [Fact]
        public void UpdateReferalRequestInfo_List_LinksLiveRequestsAndDeletesTheMedinetReferralsOfDeletedOnes()
        {
            Guid live = Guid.NewGuid(), gone = Guid.NewGuid(), mGone = Guid.NewGuid();
            SeedReferralRequests(live, gone);
            using (PracnetContext pracnet = Pracnet())
            {
                pracnet.Find<ReferralRequest>(gone).MedinetRefRequestGuid = mGone;
                pracnet.SaveChanges();
            }
            Seed(Medinet(), new TReferralDetail { ReferGUID = mGone, PracnetRefRequestGuid = gone });
            ILinkingReferalRequest liveContract = Contract.Of<ILinkingReferalRequest>(new { RefRequestGUID = live, ReferralPeriod = "12 months" });
            // The deleted request starts linked to mGone in both databases and is sent with a
            // DeletedDate.
            ILinkingReferalRequest goneContract = Contract.Of<ILinkingReferalRequest>(new { RefRequestGUID = gone, LinkedRefRequestGUID = (Guid?)mGone, DeletedDate = (DateTime?)Deleted });

            Assert.True(new LinkingReferalRequestBusiness().UpdateReferalRequestInfo(new List<ILinkingReferalRequest> { liveContract, goneContract }));

            // Only one Medinet referral remains, so mGone's row was removed and the live request's
            // row was created; 12 months becomes 12 mths.
            TReferralDetail medinet = Medinet().TReferralDetails.Single();
            Assert.Equal("12 mths", medinet.ReferralPeriod);
            AssertLinked(live, medinet.PracnetRefRequestGuid, medinet.ReferGUID, Pracnet().Find<ReferralRequest>(live).MedinetRefRequestGuid, liveContract.LinkedRefRequestGUID);
            // The deleted request's Pracnet link is cleared, while its contract still holds mGone.
            Assert.Null(Pracnet().Find<ReferralRequest>(gone).MedinetRefRequestGuid);
            Assert.Equal(mGone, goneContract.LinkedRefRequestGUID);
        }

        [Fact]
        public void UpdateReferralDoctorInfo_CreatesTheMedinetRefDocAndLinksBothSides()
        {
            Guid p = Guid.NewGuid();
            Seed(Pracnet(), new ReferringRequestingProvider { GUID = p, Surname = "Ng" });
            ILinkingReferralDoctor contract = Contract.Of<ILinkingReferralDoctor>(new { ContactGUID = p, FirstName = "Tom", ContactSurname = "Ng", ProviderNum = "4455667X", ServiceType = "Cardiology", Speciality = "Cardiologist" });

            Assert.True(new LinkingReferralDoctorBusiness().UpdateReferralDoctorInfo(contract));

            TRefDoc medinet = Medinet().TContacts.OfType<TRefDoc>().Single();
            // Speciality maps to Specialist on the Medinet referring doctor.
            Assert.Equal(new[] { "Tom", "Ng", "4455667X", "Cardiology", "Cardiologist" }, new[] { medinet.FirstName, medinet.SurName, medinet.ProviderNum, medinet.ServiceType, medinet.Specialist });
            AssertLinked(p, medinet.PracnetContactGuid, medinet.ContactGUID, Pracnet().Find<ReferringRequestingProvider>(p).MedinetContactGuid, contract.LinkedContactGUID);
        }

        [Fact]
        public void UpdateSecurityUserInfo_CreatesTheMedinetUserAndLinksBothSides()
        {
            Guid p = Guid.NewGuid(), domainUser = Guid.NewGuid();
            Seed(Pracnet(), new SecurityUser { GUID = p, UserName = "anna", AccessPatientsType = 2 });
            // AccessPatientsType is cast to byte so the proxy returns the exact property type.
            ILinkingSecurityUser contract = Contract.Of<ILinkingSecurityUser>(new { GUID = p, UserName = "anna", AccessPatientsType = (byte)2, DomainUserGuid = (Guid?)domainUser });

            Assert.True(new LinkingUserBusiness().UpdateSecurityUserInfo(contract));

            TSecurityUser medinet = Medinet().TSecurityUsers.Single();
            // The Medinet user takes user_name, AccessPatientsType and DomainUserGuid from the
            // contract.
            Assert.Equal(new object[] { "anna", (byte)2, domainUser }, new object[] { medinet.user_name, medinet.AccessPatientsType, medinet.DomainUserGuid });
            AssertLinked(p, medinet.PracnetUserGuid, medinet.userGUID, Pracnet().SecurityUsers.Single().MedinetUserGuid, contract.LinkedUserGuid);
        }

        [Fact]
        public void UpdateUserPatientInfo_CreatesTheMedinetDoctorPatientAndLinksBothSides()
        {
            Guid p = Guid.NewGuid(), user = Guid.NewGuid();
            Seed(Pracnet(), new SecurityUserPatient { GUID = p, SecurityUserGUID = Guid.NewGuid(), PatientGUID = Guid.NewGuid() });
            ILinkingUserPatient contract = Contract.Of<ILinkingUserPatient>(new { GUID = p, LinkedUserGUID = (Guid?)user });

            Assert.True(new LinkingUserPatientBusiness().UpdateUserPatientInfo(contract));

            TDoctorPatient medinet = Medinet().TDoctorPatients.Single();
            // The Medinet row's UserGuid is the contract's LinkedUserGUID.
            Assert.Equal(user, medinet.UserGuid);
            AssertLinked(p, medinet.PracnetUserPatientGuid, medinet.Guid, Pracnet().SecurityUserPatients.Single().MedinetUserPatientGuid, contract.LinkedUserPatientGUID);
        }
    }
}
